/*
 * Shows a target's descriptor effects as a list of effect lines under an optional title. Bind gets
 * a simulation object from the context, either directly or from a wrapper. It parses the target's
 * effects against that object and removes filtered properties. When the target supplies
 * parameters, it fills in their placeholders. It then hands the list to the effect mapper and fits
 * the panel's height to its children. The dynamic-title and resource panels derive from this class
 * and run this Bind before they change the title.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureEffects : GuiPanelFeature
{
    public AgePrimitiveLabel TitleLabel;

    public GuiEffectMapper EffectMapper;

    public bool OrderByValue = true;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        IDescriptorEffectProvider descriptorEffectProvider = this.target as IDescriptorEffectProvider;
        // A target that supplies no effects is not a failure here; the panel is only hidden,
        // unlike a null target, which goes through FailAndHide.
        if (descriptorEffectProvider == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        SimulationObject simulationObject = this.context as SimulationObject;
        // Any context that is neither a SimulationObject nor a wrapper leaves simulationObject
        // null, and the effects are then parsed without one.
        if (simulationObject == null)
        {
            SimulationObjectWrapper simulationObjectWrapper = this.context as SimulationObjectWrapper;
            if (simulationObjectWrapper != null)
            {
                simulationObject = simulationObjectWrapper.SimulationObject;
            }
        }
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        simulationEffectParser.ParseDescriptorEffectProvider(descriptorEffectProvider, ref list, simulationObject, false, false);
        // Both filters run before the count check, so a panel whose effects are all filtered out
        // is hidden rather than shown empty.
        PropertyFilteringHelpers.FilterOutEffectDescriptions(this, list);
        PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, list);
        if (list.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        IDescriptorEffectProviderWithParameters descriptorEffectProviderWithParameters = this.target as IDescriptorEffectProviderWithParameters;
        if (descriptorEffectProviderWithParameters != null)
        {
            object[] parameters = descriptorEffectProviderWithParameters.GetParameters(simulationObject);
            if (parameters != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Format takes priority over Override, and either string is used as a
                    // composite format, e.g. "+{0}%" with parameters {15} becomes "+15%"; a
                    // placeholder index beyond parameters.Length makes string.Format throw.
                    if (list[i].Format != null)
                    {
                        list[i].Format = string.Format(list[i].Format, parameters);
                    }
                    else if (list[i].Override != null)
                    {
                        list[i].Override = string.Format(list[i].Override, parameters);
                    }
                }
            }
        }
        if (TitleLabel != null)
        {
            // Places the lines below the title with a gap of 2 times the upscale factor, e.g.
            // title Y 4, height 20 and factor 1.5 give a top margin of 27.
            EffectMapper.EffectLinesTable.PixelMarginTop = TitleLabel.AgeTransform.Y + TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        }
        EffectMapper.LoadEffects(list, true, false, this.OrderByValue);
        // Runs after LoadEffects so that the fitted height includes the lines just loaded.
        base.AgeTransform.FitToLastVisibleChildVertically();
    }
}
