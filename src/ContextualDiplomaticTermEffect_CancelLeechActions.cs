/*
 * Cancels the choosing empire's resource-transfer fleet actions whose colonized star system
 * belongs to the other empire. Its description is a fixed localization key.
 */
using Cyrotor;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation.Advanced;

public class ContextualDiplomaticTermEffect_CancelLeechActions : ContextualDiplomaticTermEffect
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyCancelLeechActionsEffectTitle");

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfLabour agency = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(agency);
		// The filter keeps every other action kind. A transfer action is cancelled only when the
		// empire of its colonized system is otherEmpire.
		agency.ClientCancelActions(delegate(EntityAction match)
		{
			if (match is TransferResourcesFleetAction)
			{
				return ((TransferResourcesFleetAction)match).Context_ColonizedStarSystem.ColonizedStarSystem.Empire == otherEmpire;
			}
			return false;
		});
	}
}
