/*
 * Cancels the choosing empire's root-node fleet actions whose fleet stands on a node where the
 * other empire holds a star system that is not in the Lost state. The description is a fixed
 * localization key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class ContextualDiplomaticTermEffect_RemoveSpaceRoots : ContextualDiplomaticTermEffect
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyRemoveSpaceRootsEffectTitle");

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfLabour agency = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(agency);
		IColonizedStarSystemRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		// Iterates from the end, so an entry removed from the list during the loop cannot cause a
		// remaining action to be skipped.
		for (int actionIndex = agency.EntityActions.Count - 1; actionIndex >= 0; actionIndex--)
		{
			RootNodeFleetAction rootNodeFleetAction = agency.EntityActions[actionIndex] as RootNodeFleetAction;
			if (rootNodeFleetAction != null)
			{
				// The initiator is cast straight to Fleet, which throws if it is any other entity.
				GameNode gameNode = ((Fleet)rootNodeFleetAction.Initiator).GetGameNode();
				Game.AssertNotNull(gameNode);
				// Only systems owned by otherEmpire count, and a Lost system does not stop the
				// root.
				if (service.TryGetValue(otherEmpire, gameNode.NodePosition, out ColonizedStarSystem value) && value.State != StarSystemState.Lost)
				{
					rootNodeFleetAction.CancelAction();
				}
			}
		}
	}
}
