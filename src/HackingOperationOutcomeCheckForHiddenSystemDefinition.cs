/*
 * Defines an outcome that opts in to special nodes, a target kind the base type refuses to
 * subclasses by default. Its description is a fixed, highlighted, localized string.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class HackingOperationOutcomeCheckForHiddenSystemDefinition : HackingOperationOutcomeDefinition
{
    private static readonly StaticString EffectDescription = "%HackingOperationOutcomeCheckForHiddenSystemEffectDescription";

    public HackingOperationOutcomeCheckForHiddenSystemDefinition()
    {
    }
    public override bool CanTargetSpecialNodes
    {
        get
        {
            return true;
        }
    }

    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        Diagnostics.LogError("This outcome is not implemented yet.");

        base.ClientApplyEffects(hackingOperation, parameter);
    }
    /// <summary>
    /// The operation argument is not used, so every operation gets the same text.
    /// </summary>
    public override string GetDescription(HackingOperation hackingOperation)
    {
        string description = Gui.HighlightText(Gui.Localize(EffectDescription));

        return description;
    }
}
