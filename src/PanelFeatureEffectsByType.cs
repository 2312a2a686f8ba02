/*
 * Lists only the target's effects whose descriptors have the type named by TypeToFilter. Bind
 * requires an effect provider and reports any other target as a failure. It gives the lazily
 * filtered descriptors and the provider's default class to the parser, then removes filtered
 * properties. An empty result hides the panel; otherwise the mapper loads the lines and the panel
 * height is fitted.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using UnityEngine;

public class PanelFeatureEffectsByType : GuiPanelFeature
{
    public AgePrimitiveLabel TitleLabel;
    public GuiEffectMapper EffectMapper;
    /// <summary>
    /// Compared with each descriptor's Type through CompareTo, and only a result of 0, an exact
    /// match, is kept.
    /// </summary>
    public string TypeToFilter;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        IDescriptorEffectProvider provider = this.target as IDescriptorEffectProvider;
        if (provider == null)
        {
            FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", new object[] { this.target });
            return;
        }
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser parser = new SimulationEffectParser();
        // GetFilteredDescriptors is an iterator, so the type comparison runs while the parser
        // enumerates, not before this call.
        parser.ParseSimulationDescriptors(GetFilteredDescriptors(provider), ref list, provider.DefaultClass, null, null, true, false, 0, 1f);
        PropertyFilteringHelpers.FilterOutEffectDescriptions(this, list);
        PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, list);
        if (list.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        EffectMapper.LoadEffects(list, true, false, true);
        base.AgeTransform.FitToLastVisibleChildVertically();
    }

    /// <summary>
    /// Yields descriptors in the provider's own order and skips each one whose Type does not
    /// compare equal to TypeToFilter; nothing is read until the caller enumerates.
    /// </summary>
    private IEnumerable<SimulationDescriptor> GetFilteredDescriptors(IDescriptorEffectProvider descriptorEffectProvider)
    {
        foreach (SimulationDescriptor simulationDescriptor in descriptorEffectProvider.GetDescriptors())
        {
            if (simulationDescriptor.Type.CompareTo(this.TypeToFilter) == 0)
            {
                yield return simulationDescriptor;
            }
        }
        yield break;
    }
}
