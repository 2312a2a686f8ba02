using Cyrotor;

/// <summary>
/// The game's GUI manager; Registers names the registry paths of the GUI's user options.
/// </summary>
public class GuiManager
{
	public static class Registers
	{
		public static readonly StaticString DisplayRealTimeClock = "UserOptions/DisplayRealTimeClock";

		public static readonly StaticString RealTimeClockFormat = "UserOptions/RealTimeClockFormat";
	}
}
