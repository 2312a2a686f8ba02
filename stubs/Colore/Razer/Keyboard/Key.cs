// Stand-in for Corale.Colore, the keyboard-lighting SDK: Key, the keys of the lit keyboard.
namespace Corale.Colore.Razer.Keyboard
{
	public enum Key
	{
		Escape,
		F1,
		F2,
		F3,
		F4,
		F5,
		F6,
		F7,
		F8,
		F9,
		F10,
		F11,
		F12,
		Tab,
		Backspace,
		Minus,
		Plus
	}
}
