using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A law in force in a senate: its simulation object holds the upkeep properties; it counts the turns
/// left from the turn it began.
/// </summary>
public class ActiveLaw : SimulationObjectWrapper, IGameEntity
{
	public ActiveLaw(GameEntityGUID guid, LawDefinition lawDefinition, int beginTurn, int duration) : base(new StaticString("ActiveLaw#" + guid))
	{
		this.GUID = guid;
		this.LawDefinition = lawDefinition;
		this.BeginTurn = beginTurn;
		this.Duration = duration;
		this.IsForced = lawDefinition != null && lawDefinition.IsForced;
	}

	public GameEntityGUID GUID { get; private set; }

	public LawDefinition LawDefinition { get; private set; }

	public int BeginTurn { get; private set; }

	public int Duration { get; private set; }

	public bool IsForced { get; set; }

	// Set on laws that may not be cancelled (by abrogation or by the bailiff).
	public bool NoCancel { get; set; }

	public int RemainingTurns { get; set; }

	public float MoneyUpkeep
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Law.EmpireMoneyUpkeep);
		}
	}

	public float EmpirePointUpkeep
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Law.EmpireEmpirePointUpkeep);
		}
	}

	public void UpdateRemainingTurns(int turn)
	{
		this.RemainingTurns = System.Math.Max(0, this.BeginTurn + this.Duration - turn);
	}
}
