using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public interface IConstellationOwnershipStatus
{
	SimulationDescriptor[] ColonyBonusSimulationDescriptors { get; }

	List<EffectDescription> GetEffectsDescription();
}
