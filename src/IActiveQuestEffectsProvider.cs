/*
 * Supplies the effect descriptions of active quest effects as a list.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;

public interface IActiveQuestEffectsProvider
{
	List<EffectDescription> GetEffectDescriptions();
}
