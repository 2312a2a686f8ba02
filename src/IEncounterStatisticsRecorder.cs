/// <summary>
/// An entity that samples its own values while a battle plays, for the battle report's graphs.
/// </summary>
public interface IEncounterStatisticsRecorder
{
	bool AutonomouslyUpdated { get; }

	void UpdateRecording(double time);
}
