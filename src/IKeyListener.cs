using UnityEngine.EventSystems;

/// <summary>
/// Receives the flicks that KeyInput sends up the hierarchy from the object it is on.
/// </summary>
public interface IKeyListener : IEventSystemHandler
{
	void OnFlick(KeyInput.Direction dir, int count);
}
