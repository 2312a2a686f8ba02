// Stand-in for the Unity engine: CreateAssetMenu, adds a data asset type to the editor's create menu.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName
		{
			get;
			set;
		}

		public string menuName
		{
			get;
			set;
		}
	}
}
