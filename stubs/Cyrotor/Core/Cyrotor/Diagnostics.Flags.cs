// Stand-in for the framework's Diagnostics.Flags: the log channels the game tags its messages with.
namespace Cyrotor
{
	public static partial class Diagnostics
	{
		[System.Flags]
		public enum Flags
		{
			None = 0,
			Game = 1 << 0,
			Server = 1 << 1,
			AI = 1 << 2,
			Orders = 1 << 3,
			Session = 1 << 4,
			GameKernelInterface = 1 << 5,
			CommandExecution = 1 << 6,
			Pirates = 1 << 7,
			Gameplay = 1 << 8,
			GameClient = 1 << 9,
			Order = 1 << 10,
			Data = 1 << 11,
			Network = 1 << 12,
			Database = 1 << 13,
			Cards = 1 << 14,
			Warning = 1 << 15,
			GameData = 1 << 16,
			DebugOnly = 1 << 17,
			Agency = 1 << 18,
			Simulation = 1 << 19,
			ProfilingLog = 1 << 20,
			Lab = 1 << 21,
			Diplomacy = 1 << 22,
			DefaultWarning = 1 << 23,
			xData = 1 << 24,
		}
	}
}
