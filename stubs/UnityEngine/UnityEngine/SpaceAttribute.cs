// Stand-in for the Unity engine: Space, a gap before a field in the editor's inspector.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class SpaceAttribute : Attribute
	{
	}
}
