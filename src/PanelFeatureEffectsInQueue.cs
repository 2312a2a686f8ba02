/*
 * Shows the effects a target holds in a queue rather than its applied effects. A private adapter
 * presents the queue provider as an ordinary effect provider, so the shared parser reads the
 * queued descriptors and class with no separate path. After parsing and filtering, an empty list
 * hides the panel. Otherwise the lines are loaded, the children are arranged and the height is
 * fitted, never below minimumHeight.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureEffectsInQueue : GuiPanelFeature
{
    public AgePrimitiveLabel TitleLabel;
    public GuiEffectMapper EffectMapper;

    /// <summary>
    /// DefaultClass and GetDescriptors forward to the in-queue members of the wrapped provider; the
    /// adapter holds nothing but that reference.
    /// </summary>
    private struct ProviderAdapter : IDescriptorEffectProvider
    {
        private readonly IDescriptorEffectInQueueProvider provider;
        
        public ProviderAdapter(IDescriptorEffectInQueueProvider provider)
        {
            this.provider = provider;
        }
        
        public StaticString DefaultClass
        {
            get
            {
                return this.provider.DefaultClassInQueue;
            }
        }
        
        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            return this.provider.GetDescriptorsInQueue();
        }
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        IDescriptorEffectInQueueProvider descriptorEffectProvider = this.target as IDescriptorEffectInQueueProvider;
        if (descriptorEffectProvider == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        // No simulation object is passed, so the queued effects are parsed without one.
        simulationEffectParser.ParseDescriptorEffectProvider(new PanelFeatureEffectsInQueue.ProviderAdapter(descriptorEffectProvider), ref list, null, true, false);
        PropertyFilteringHelpers.FilterOutEffectDescriptions(this, list);
        PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, list);
        if (list.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        EffectMapper.LoadEffects(list, true, false, true);
        // Children are arranged before fitting so the fit measures their final positions; the Max
        // then keeps the panel at least minimumHeight tall, e.g. a fitted 40 with a minimum of 60
        // gives 60.
        base.AgeTransform.ArrangeChildren(false);
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }
}
