// Stand-in for the Cyrotor framework: the names of the lobby data a session shares.
namespace Cyrotor.Unity.Session
{
	public static class LobbyData
	{
		public const string SessionMode = "SessionMode";
		public const string GameSyncState = "GameSyncState";
		public const string PlayerInTransition = "PlayerInTransition";
		public const string IsAutotest = "IsAutotest";
		public const string GameHasEnded = "GameHasEnded";
		public const string GameIsMigrating = "GameIsMigrating";
		public const string GameInProgress = "GameInProgress";
		public const string Ready = "Ready";

		public static class GameSettings
		{
			public const string BattleOutcomeTimer = "GameSettings/BattleOutcomeTimer";
			public const string BattleOutcomeTimerDuration = "GameSettings/BattleOutcomeTimerDuration";
			public const string BattleAutoStartTimer = "GameSettings/BattleAutoStartTimer";
			public const string BattleAutoStartTimerDuration = "GameSettings/BattleAutoStartTimerDuration";
			public const string HackingOutcomeTimer = "GameSettings/HackingOutcomeTimer";
			public const string HackingOutcomeTimerDuration = "GameSettings/HackingOutcomeTimerDuration";
			public const string WithRandomEvents = "GameSettings/WithRandomEvents";
			public const string RandomEventsProbability = "GameSettings/RandomEventsProbability";
			public const string OvertimeMode = "GameSettings/OvertimeMode";
			public const string MultiplayerQuestsEventsProbability = "GameSettings/MultiplayerQuestsEventsProbability";
			public const string MetaplotProbability = "GameSettings/MetaplotProbability";
			public const string JuggernautQuestEnabled = "GameSettings/JuggernautQuestEnabled";
			public const string GlobalTimer = "GameSettings/GlobalTimer";
			public const string GameSpeed = "GameSettings/GameSpeed";
			public const string GameDifficulty = "GameSettings/GameDifficulty";
			public const string AllowSpaceBattleRewatch = "GameSettings/AllowSpaceBattleRewatch";
		}

		public static class WorldSettings
		{
			public const string GalaxySize = "WorldSettings/GalaxySize";
			public const string GalaxyShape = "WorldSettings/GalaxyShape";
			public const string GalaxyDensity = "WorldSettings/GalaxyDensity";
		}
	}
}
