// Stand-in for the Cyrotor framework: the developer preferences of the application; all off by default.
namespace Cyrotor.Unity.Framework
{
	public class ApplicationPreferences
	{
		public Cyrotor.Diagnostics.LogFormat DiagnosticsLogFormat { get; set; }

		public bool EnableModdingTools { get; set; }

		public bool EnableAIOnHumanPlayersAtStartup { get; set; }

		public bool ForceSimpleEncounter { get; set; }

		public bool DisableSimpleEncounter { get; set; }

		public bool DisableSimpleEncounterRetreat { get; set; }

		public bool DisableVisualAnomaly { get; set; }

		public bool DeactivateAI { get; set; }

		public bool ForceAIReleaseMode { get; set; }

		public bool EnableImageDebug { get; set; }
	}
}
