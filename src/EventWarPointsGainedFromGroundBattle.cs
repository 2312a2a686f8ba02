using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// War points an empire earns against another from a ground battle.
/// </summary>
public class EventWarPointsGainedFromGroundBattle : EmpireEvent, IWarPointsProvider
{
	public EventWarPointsGainedFromGroundBattle(Empire empire, Empire otherEmpire, float warPoints)
		: base(empire, new object[] { otherEmpire })
	{
		this.OtherEmpire = otherEmpire;
		this.WarPoints = warPoints;
	}

	public Empire OtherEmpire { get; private set; }

	public float WarPoints { get; private set; }

	// The war manager applies the points to the empire's side of its war with the other empire.
	public bool TryApplyWarPointsGain()
	{
		WarInstance warInstance;
		if (!Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires((Empire)this.Empire, this.OtherEmpire, out warInstance))
		{
			return false;
		}
		warInstance.GetWarEmpire(this.Empire.Index).TransferWarPoints(this.WarPoints, "GroundBattle");
		return true;
	}
}
