/*
 * Ownership status of one constellation: whether it has an owner or is owned by a given empire,
 * the colony count per empire, an ownership threshold, colony bonus descriptors, effect
 * descriptions, and the owner's localized name with its color.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public interface IConstellationOwnershipStatus
{
	Constellation Constellation { get; }

	SimulationDescriptor[] ColonyBonusSimulationDescriptors { get; }

	List<EffectDescription> GetEffectsDescription();

	bool HasOwner();

	bool IsOwnedBy(Empire empire);

	int GetColoniesCount(Empire empire);

	int GetOwnershipThreshold();

	string GetLocalizedOwner(out UnityEngine.Color ownerColor);
}
