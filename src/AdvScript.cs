// The namespace of the scenario tools. OptionScene imports it and uses none of its types.
namespace AdvScript
{
	static class Namespace
	{
	}
}
