/*
 * Supplies a sequence of anomalies that callers can enumerate.
 */
using System.Collections.Generic;

public interface IAnomaliesProvider
{
	IEnumerable<Anomaly> GetAnomalies();
}
