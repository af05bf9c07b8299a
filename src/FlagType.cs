/// <summary>
/// Global flags live in the common save data and hold across plays; local flags belong to the
/// current slot.
/// </summary>
public enum FlagType
{
	Global,
	Local,
}
