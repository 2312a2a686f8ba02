// Stand-in for the Unity engine: KeyCode, the keyboard keys, with the engine's numbering.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Plus = 43,
		Minus = 45,
		R = 114,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		UpArrow = 273,
		DownArrow = 274,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308
	}
}
