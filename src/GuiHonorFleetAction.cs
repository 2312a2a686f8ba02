/*
 * Tooltip wrapper for a fleet honor action. Its effect sets show the action's descriptors on the
 * fleet and, separately, descriptors applied through zone effects under the juggernaut title. Each
 * set is added only when it has descriptors, so the list may be empty.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiHonorFleetAction : GuiEntityAction, IDescriptorEffectSetProvider
{
    private static readonly string ReadOnlyTooltipClass = "HonorFleetAction";
    private static readonly StaticString ReadOnlyDefaultClass = "ClassEmpire";

    #region Constructors (1)

    public GuiHonorFleetAction(HonorFleetActionDefinition honorFleetActionDefinition)
        : base(honorFleetActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction)
    {
    }

    #endregion Constructors

    #region Properties (4)

    public HonorFleetActionDefinition HonorFleetActionDefinition
    {
        get
        {
            return this.EntityActionDefinition as HonorFleetActionDefinition;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return GuiHonorFleetAction.ReadOnlyTooltipClass;
        }
    }

    public override string Description
    {
        get
        {
            return Gui.GetLocalizedDescription(this.HonorFleetActionDefinition.Name);
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return GuiHonorFleetAction.ReadOnlyDefaultClass;
        }
    }

    #endregion Properties

    #region Methods (1)

    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        // Expects the same single effect set as the empire honor action.
        Gui.Assert(demandedSet == PanelFeatureEffectsSets.EffectSet.HonorAction);

        List<DescriptorEffectSet> result = new List<DescriptorEffectSet>();
        // The fleet set uses SimulationDescriptors and appears only when at least one exists.
        if (this.HonorFleetActionDefinition.SimulationDescriptors.Length > 0)
        {
            result.Add(new DescriptorEffectSet("%PanelFeatureHonorActionOnFleetDescriptorSetTitle", this.DefaultClass, this.HonorFleetActionDefinition.SimulationDescriptors));
        }

        List<SimulationDescriptor> zoneEffectDescriptors = new List<SimulationDescriptor>();
        if (this.HonorFleetActionDefinition.ZoneEffects.Length > 0)
        {
            // Only apply-descriptor zone effects contribute, and the descriptors from all of them
            // are merged into one list in definition order.
            foreach (ZoneEffectDefinition zoneEffectDefinition in this.HonorFleetActionDefinition.ZoneEffects)
            {
                ZoneEffectDefinition_ApplyDescriptors zoneEffect = zoneEffectDefinition as ZoneEffectDefinition_ApplyDescriptors;
                if (zoneEffect != null)
                {
                    zoneEffectDescriptors.AddRange(zoneEffect.Descriptors);
                }
            }

            // The juggernaut set is skipped when no zone effect supplied descriptors, for example
            // when every zone effect is of another kind.
            if (zoneEffectDescriptors.Count > 0)
            {
                result.Add(new DescriptorEffectSet("%PanelFeatureHonorActionOnJuggernautDescriptorSetTitle", this.DefaultClass, zoneEffectDescriptors));
            }
        }

        return result;
    }

    #endregion Methods
}
