using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The garrison a star system or another entity keeps its docked ships in.
/// </summary>
public class Hangar : Garrison
{
	public Hangar(GameEntityGUID guid) : base(guid, new StaticString("Hangar#" + guid), ModifierForwardType.Default)
	{
	}

	public SimulationObjectWrapper OwnerEntity { get; set; }
}
