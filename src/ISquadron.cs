/*
 * Exposes a squadron's encounter GUID, simulation object, formation and formation prerequisite
 * context, plus a settable meta formation to follow.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface ISquadron
{
	GameEntityGUID EncounterEntityGUID { get; }

	SimulationObject SimulationObject { get; }

	SquadronFormation Formation { get; }

	SquadronMetaFormation MetaFormationToFollow { get; set; }

	PrerequisiteContext FormationPrerequisiteContext { get; }
}
