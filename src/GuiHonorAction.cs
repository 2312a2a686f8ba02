/*
 * Tooltip wrapper for an empire-wide honor action, built from its HonorActionDefinition. It
 * reports the action's duration scaled by the player's game speed and, while the action runs in
 * the player's DepartmentOfLabour, how many turns remain. GetDescriptorSet lists one titled effect
 * set per allowed target, drawing juggernaut effects from zone effects and all other targets'
 * effects from the definition's target descriptors.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiHonorAction : GuiEntityAction, IDescriptorEffectSetProvider, IDurationProvider
{
    /// <summary>
    /// Public tooltip class that callers can pass as overrideTooltipClass.
    /// </summary>
    public static readonly string ReadOnlyTooltipClassSimple = "HonorActionSimple";

    private static readonly string ReadOnlyTooltipClass = "HonorAction";
    private static readonly StaticString ReadOnlyDefaultClass = "ClassEmpire";

    #region Fields (1)

    /// <summary>
    /// Empty by default; any non-empty value replaces the standard HonorAction tooltip class.
    /// </summary>
    private string overrideTooltipClass;

    #endregion Fields

    #region Constructors (1)

    public GuiHonorAction(HonorActionDefinition honorActionDefinition, string overrideTooltipClass = "")
        : base(honorActionDefinition, GuiEntityAction.ActionCategory.CategoryEmpireAction)
    {
        this.overrideTooltipClass = overrideTooltipClass;
    }

    #endregion Constructors

    #region Properties (6)

    public HonorActionDefinition HonorActionDefinition
    {
        get
        {
            return this.EntityActionDefinition as HonorActionDefinition;
        }
    }

    public override string TooltipClass
    {
        get
        {
            if (!string.IsNullOrEmpty(this.overrideTooltipClass))
            {
                return this.overrideTooltipClass;
            }
            return GuiHonorAction.ReadOnlyTooltipClass;
        }
    }

    public override string Description
    {
        get
        {
            return Gui.GetLocalizedDescription(this.HonorActionDefinition.Name);
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return GuiHonorAction.ReadOnlyDefaultClass;
        }
    }

    public int RemainingTurns
    {
        get
        {
            DepartmentOfLabour departmentOfLabour = Gui.PlayerEmpire.GetAgency<DepartmentOfLabour>();
            if (departmentOfLabour != null)
            {
                // The running instance is found through the player's DepartmentOfLabour, and the
                // turns left are its end turn minus the current turn, so EndTurn 12 on turn 9
                // gives 3. The result is -1 when the department or a running action is missing.
                HonorAction honorAction = departmentOfLabour.GetEntityActionByDefinition(this.HonorActionDefinition) as HonorAction;
                if (honorAction != null)
                {
                    IEndTurnService service = Services.GetService<IEndTurnService>();
                    return honorAction.EndTurn - service.Turn;
                }
            }
            return -1;
        }
    }

    public int DurationTurns
    {
        get
        {
            // Base duration scaled by the player's game speed multiplier and rounded up, so 5
            // turns at 1.5 gives 7.5, shown as 8.
            return Mathf.CeilToInt(this.HonorActionDefinition.Duration * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
        }
    }
    public StaticString DurationLocalizationKey
    {
        get { return PanelFeatureDuration.DurationLocalization; }
    }
    public StaticString RemainingTurnsLocalizationKey
    {
        get { return PanelFeatureDuration.RemainingTurnsLocalization; }
    }


    #endregion Properties


    #region Methods (1)

    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        // Only the HonorAction effect set is expected here.
        Gui.Assert(demandedSet == PanelFeatureEffectsSets.EffectSet.HonorAction);

        List<DescriptorEffectSet> result = new List<DescriptorEffectSet>();
        foreach (HonorActionDefinition.HonorActionTarget honorActionTarget in this.HonorActionDefinition.AllowedTargets)
        {
            // The title key is built from the enum member's name, so each target needs a matching
            // localization entry.
            string descriptorSetTitle = string.Format("%PanelFeatureHonorActionOn{0}DescriptorSetTitle", honorActionTarget.ToString());

            // Juggernaut targets collect descriptors from apply-descriptor zone effects and skip
            // other zone effect kinds. Every other target gets the same DescriptorsOnTarget under
            // its own title, and sets are added even when their descriptor lists are empty.
            if (honorActionTarget == HonorActionDefinition.HonorActionTarget.Juggernaut)
            {
                List<SimulationDescriptor> zoneEffectDescriptors = new List<SimulationDescriptor>();
                foreach (ZoneEffectDefinition zoneEffectDefinition in this.HonorActionDefinition.ZoneEffectsOnTarget)
                {
                    ZoneEffectDefinition_ApplyDescriptors zoneEffect = zoneEffectDefinition as ZoneEffectDefinition_ApplyDescriptors;
                    if (zoneEffect != null)
                    {
                        zoneEffectDescriptors.AddRange(zoneEffect.Descriptors);
                    }
                }

                result.Add(new DescriptorEffectSet(descriptorSetTitle, this.DefaultClass, zoneEffectDescriptors));
            }
            else
            {
                result.Add(new DescriptorEffectSet(descriptorSetTitle, this.DefaultClass, this.HonorActionDefinition.DescriptorsOnTarget));
            }
        }

        return result;
    }

    #endregion Methods
}
