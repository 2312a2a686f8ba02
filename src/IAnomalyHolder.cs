using Cyrotor;

/// <summary>
/// An entity that carries anomalies (a planet).
/// </summary>
public interface IAnomalyHolder
{
	Anomaly GetAnomalyByName(StaticString anomalyName);

	void AddAnomaly(Anomaly anomaly);

	void RemoveAnomaly(Anomaly anomaly);
}
