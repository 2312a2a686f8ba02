// Stand-in for the Unity engine: Input keeps the keys and mouse buttons held this frame, the mouse position and the wheel's turn, as plain settable state.
namespace UnityEngine
{
	using System.Collections.Generic;

	public static class Input
	{
		private static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releasedKeys = new HashSet<KeyCode>();
		private static readonly HashSet<int> pressedMouseButtons = new HashSet<int>();
		private static Vector2 scrollDelta;
		private static int scrollFrame;

		public static Vector3 mousePosition
		{
			get;
			set;
		}

		// A turn of the wheel is read in the next frame only, as the engine reports it for one frame.
		public static Vector2 mouseScrollDelta
		{
			get
			{
				return (Time.frameCount == Input.scrollFrame) ? Input.scrollDelta : Vector2.zero;
			}
			set
			{
				Input.scrollDelta = value;
				Input.scrollFrame = Time.frameCount + 1;
			}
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
