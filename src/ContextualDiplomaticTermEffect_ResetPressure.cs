/*
 * Effect that lists a fixed title key as its description and, when applied, clears the diplomatic
 * pressure each of the two empires holds toward the other.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class ContextualDiplomaticTermEffect_ResetPressure : ContextualDiplomaticTermEffect
{
    private StaticString effectDescription = new StaticString("%ContextualDiplomacyResetPressureEffectTitle");

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice,
       Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        // Adds the key itself, converted from StaticString, rather than localized text.
        effectDescriptions.Add(effectDescription);
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        DepartmentOfForeignAffairs empireAgency = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(empireAgency);
        // The reset runs in both directions, so pressure is cleared symmetrically between the
        // pair.
        empireAgency.ResetDiplomaticPressureValueTowardEmpire(otherEmpire);

        DepartmentOfForeignAffairs otherAgency = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(otherAgency);
        otherAgency.ResetDiplomaticPressureValueTowardEmpire(empireWithChoice);

    }

}
