// Stand-in for the Unity engine: ExecuteInEditMode, lets a script run in the editor.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditModeAttribute : Attribute
	{
	}
}
