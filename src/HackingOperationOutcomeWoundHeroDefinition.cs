/*
 * Hero-injuring outcome for a hacked system. CheckHackingEmpireAndTarget rejects a target system
 * with no assigned hero and records a NoHeroOnSystem failure. ClientApplyEffects works on the
 * colony found at the operation's target node. GetDescription starts from the fixed effect text.
 * It appends the hero's name only when a colony and hero are present and the hero's definition is
 * not hidden.
 */
#region Using Directives

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Injures the hero assigned to the targeted system.
/// </summary>
public class HackingOperationOutcomeWoundHeroDefinition : HackingOperationOutcomeSystemDefinition
{
    #region Constants

    private static readonly StaticString EffectDescription = new StaticString("%HackingOperationOutcomeWoundHeroEffectDescription");

    private static readonly StaticString HeroNameFormat = new StaticString("%HackingOperationOutcomeWoundHeroNameFormat");

    #endregion

    #region Methods

    public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target,
                                                     List<FailureInfo> failureInfos = null)
    {
        if (base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos) == false)
        {
            return false;
        }

        var targetSystem = HackingOperation.GetTargetSystem(target);
        Game.AssertNotNull(targetSystem);

        // This check runs before the operation. ClientApplyEffects checks for a hero again,
        // because this check does not guarantee one later.
        if (targetSystem.AssignedHero == null)
        {
            FailureInfo.Add(FailureFlags.NoHeroOnSystem, failureInfos);
            return false;
        }

        return true;
    }

    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        // The colony is looked up through the operation's target node, and a missing colony trips
        // the assertion before any injury.
        ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
        Game.AssertNotNull(colonyOnTargetNode);
        // The hero may have left since the check passed; only a present hero is injured.
        // The hero is injured before the base effects run.
        if (colonyOnTargetNode.AssignedHero != null)
        {
            colonyOnTargetNode.AssignedHero.Injure();
        }

        base.ClientApplyEffects(hackingOperation, parameter);
    }

    public override string GetDescription(HackingOperation hackingOperation)
    {
        // The generic effect text is always present, even when no hero can be named.
        string description = Gui.HighlightText(Gui.Localize(EffectDescription));

        ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
        // The null-conditional covers a missing colony. With no hero, or with a hidden hero
        // definition, only the generic text is returned.
        if (colonyOnTargetNode?.AssignedHero != null && colonyOnTargetNode.AssignedHero.Definition.Hidden == false)
        {
            // The name text is concatenated with no separator added in this method.
            description += Gui.HighlightText(Gui.Localize(HeroNameFormat, colonyOnTargetNode.AssignedHero.LocalizedName));
        }

        return description;
    }

    #endregion
}
