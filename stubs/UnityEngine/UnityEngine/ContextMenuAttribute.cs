// Stand-in for the Unity engine: ContextMenu, adds a method to a component's editor menu.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenuAttribute : Attribute
	{
		public readonly string menuItem;

		public ContextMenuAttribute(string itemName)
		{
			this.menuItem = itemName;
		}
	}
}
