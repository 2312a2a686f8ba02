// Stand-in for the Unity engine: HideInInspector, keeps a field out of the editor's inspector.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspectorAttribute : Attribute
	{
	}
}
