/*
 * Defines a system outcome with client-side effects. After the base effects run, the starting
 * empire gains RelationPointsGain pirate relation points through the pirates management service.
 * The amount is read from an XML attribute.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class HackingOperationOutcomeChangePirateRelationDefinition : HackingOperationOutcomeSystemDefinition
{
    private static readonly StaticString EffectDescription = "%HackingOperationOutcomeChangePirateRelationEffectDescription";

    public HackingOperationOutcomeChangePirateRelationDefinition()
    {
    }

    [XmlAttribute]
    public int RelationPointsGain { get; private set; }

    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        base.ClientApplyEffects(hackingOperation, parameter);

        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        Diagnostics.Assert(piratesManagementService != null);

        piratesManagementService.TransferRelationPoints(hackingOperation.Start.Empire, RelationPointsGain);
    }

    /// <summary>
    /// Returns the same highlighted, localized text for every operation; the relation amount is not
    /// inserted into it.
    /// </summary>
    public override string GetDescription(HackingOperation hackingOperation)
    {
        string description = Gui.HighlightText(Gui.Localize(EffectDescription));

        return description;
    }
}
