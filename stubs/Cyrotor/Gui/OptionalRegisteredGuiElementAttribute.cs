// Stand-in for the Cyrotor framework: marks a window whose GUI element may be missing from the registry.
using System;

namespace Cyrotor.Unity.Gui
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class OptionalRegisteredGuiElementAttribute : Attribute
	{
	}
}
