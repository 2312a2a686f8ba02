using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a detection probe destroyed by another empire.
/// </summary>
public class EventDetectionProbeDestroyed : EmpireEvent
{
	public EventDetectionProbeDestroyed(Empire empire, Empire instigator, DetectionProbe detectionProbe)
		: base(empire, instigator, new object[0])
	{
		this.DetectionProbe = detectionProbe;
	}

	public DetectionProbe DetectionProbe { get; private set; }
}
