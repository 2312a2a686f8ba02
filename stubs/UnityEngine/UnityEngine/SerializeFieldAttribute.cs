// Stand-in for the Unity engine: SerializeField, marks a private field as saved with its object.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeFieldAttribute : Attribute
	{
	}
}
