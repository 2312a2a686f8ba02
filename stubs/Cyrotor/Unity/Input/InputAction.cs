// Stand-in for the Cyrotor framework: the names of the input actions.
namespace Cyrotor.Unity.Input
{
	public static class InputAction
	{
		public static readonly StaticString Up = new StaticString("Up");
		public static readonly StaticString Down = new StaticString("Down");
		public static readonly StaticString Next = new StaticString("Next");
		public static readonly StaticString Previous = new StaticString("Previous");
		public static readonly StaticString Validate = new StaticString("Validate");
		public static readonly StaticString Exit = new StaticString("Exit");
		public static readonly StaticString RightClick = new StaticString("RightClick");
		public static readonly StaticString EndTurn = new StaticString("EndTurn");
		public static readonly StaticString SleepForThisTurn = new StaticString("SleepForThisTurn");
		public static readonly StaticString EncounterResetSpeed = new StaticString("EncounterResetSpeed");
		public static readonly StaticString EncounterSlowDown = new StaticString("EncounterSlowDown");
		public static readonly StaticString EncounterSpeedUp = new StaticString("EncounterSpeedUp");
		public static readonly StaticString DebugSwitchToEmpire0 = new StaticString("DebugSwitchToEmpire0");
		public static readonly StaticString DebugSwitchToEmpire1 = new StaticString("DebugSwitchToEmpire1");
		public static readonly StaticString DebugSwitchToEmpire2 = new StaticString("DebugSwitchToEmpire2");
		public static readonly StaticString DebugSwitchToEmpire3 = new StaticString("DebugSwitchToEmpire3");
		public static readonly StaticString DebugSwitchToEmpire4 = new StaticString("DebugSwitchToEmpire4");
		public static readonly StaticString DebugSwitchToEmpire5 = new StaticString("DebugSwitchToEmpire5");
		public static readonly StaticString DebugSwitchToEmpire6 = new StaticString("DebugSwitchToEmpire6");
		public static readonly StaticString DebugSwitchToEmpire7 = new StaticString("DebugSwitchToEmpire7");
		public static readonly StaticString DebugSwitchToEmpire8 = new StaticString("DebugSwitchToEmpire8");
		public static readonly StaticString DebugSwitchToEmpire9 = new StaticString("DebugSwitchToEmpire9");
		public static readonly StaticString DebugSwitchToEmpire10 = new StaticString("DebugSwitchToEmpire10");
		public static readonly StaticString DebugSwitchToEmpire11 = new StaticString("DebugSwitchToEmpire11");
	}
}
