// Stand-in for the Unity engine: Input keeps the keys and mouse buttons held this frame and the mouse position, as plain settable state.
namespace UnityEngine
{
	using System.Collections.Generic;

	public static class Input
	{
		private static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releasedKeys = new HashSet<KeyCode>();
		private static readonly HashSet<int> pressedMouseButtons = new HashSet<int>();

		public static Vector3 mousePosition
		{
			get;
			set;
		}

		public static bool GetKey(KeyCode key)
		{
			return Input.heldKeys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Input.pressedKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Input.releasedKeys.Contains(key);
		}

		public static bool IsControlKeyDown()
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}

		public static bool IsShiftKeyDown()
		{
			return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}

		public static bool IsAltKeyDown()
		{
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Input.pressedMouseButtons.Contains(button);
		}
	}
}
