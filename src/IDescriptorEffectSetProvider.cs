/*
 * Returns the descriptor effect sets matching the requested panel effect set.
 */
using System.Collections.Generic;

public interface IDescriptorEffectSetProvider
{
	List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet);
}
