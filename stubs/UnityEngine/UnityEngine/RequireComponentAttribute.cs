// Stand-in for the Unity engine: RequireComponent, names a component a script needs beside it.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponentAttribute : Attribute
	{
		public Type m_Type0;

		public RequireComponentAttribute(Type requiredComponent)
		{
			this.m_Type0 = requiredComponent;
		}
	}
}
