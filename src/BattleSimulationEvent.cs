/// <summary>
/// Something that happened in the battle simulation that battle actions may react to: who did it,
/// to whom, and when.
/// </summary>
public class BattleSimulationEvent
{
	public BattleSimulationEvent(EncounterEventType eventType, double time, IBattleSimulationEntity initiator, IBattleSimulationEntity target, bool fromFleet, uint actionId)
	{
		this.EventType = eventType;
		this.Time = time;
		this.Initiator = initiator;
		this.Target = target;
		this.FromFleet = fromFleet;
		this.ActionId = actionId;
	}

	public uint ActionId { get; private set; }

	public EncounterEventType EventType { get; private set; }

	public bool FromFleet { get; private set; }

	public IBattleSimulationEntity Initiator { get; private set; }

	public IBattleSimulationEntity Target { get; private set; }

	public double Time { get; private set; }
}
