/*
 * Implements a hacking outcome aimed at a special node located at the hacking empire's home system
 * position, letting that empire recolonize it as a colony. Validation requires the node to have
 * planets and no outpost or colony at that position. On the server, a colonize order is posted for
 * a planet of the lost system if the empire still has one on record, or else for the node's first
 * planet. The order carries one unit of the faction's major population affinity.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class HackingOperationOutcomeReclaimLostSystemDefinition : HackingOperationOutcomeDefinition
{
	public static StaticString EffectDescription = "%HackingOperationOutcomeReclaimLostSystemEffectDescription";

	public override bool CanTargetSpecialNodes => true;

	public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
		{
			return false;
		}
		SpecialNode specialNode = target as SpecialNode;
		Game.AssertNotNull(specialNode);
		DepartmentOfTheInterior agency = hackingEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		// Fails if the node is not at the empire's home system position or has no planets. Both
		// cases report the same flag.
		if (agency.HomeSystemNode.NodePosition != specialNode.NodePosition || specialNode.Planets.Count == 0)
		{
			FailureInfo.Add(FailureFlags.NoReclaimableSystemHere, failureInfos);
			return false;
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		foreach (ColonizedStarSystem value in service.GetValues(specialNode.NodePosition))
		{
			// Any outpost or colony already at that position, whoever owns it, blocks the reclaim.
			// Systems in other states do not.
			if (value.State == StarSystemState.Outpost || value.State == StarSystemState.Colony)
			{
				FailureInfo.Add(FailureFlags.NoReclaimableSystemHere, failureInfos);
				return false;
			}
		}
		ColonizedStarSystem starSystem = agency.GetStarSystem(specialNode.NodePosition, searchInLostSystems: true);
		return true;
	}

	public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
	{
		base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
		SpecialNode specialNode = hackingOperation.TargetNode as SpecialNode;
		Game.AssertNotNull(specialNode);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// The empire comes from the operation's EmpireIndex, and the same index goes on the order.
		Empire empire = game.Empires[hackingOperation.EmpireIndex];
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		// searchInLostSystems lets the lookup include systems the empire has lost. If one is found
		// with colonized planets, the planet behind its first entry is used.
		ColonizedStarSystem starSystem = agency.GetStarSystem(specialNode.NodePosition, searchInLostSystems: true);
		GameEntityGUID planetGUID;
		if (starSystem != null && starSystem.PlanetsColonized.Count > 0)
		{
			planetGUID = starSystem.PlanetsColonized[0].Planet.GUID;
		}
		else
		{
			// The fallback relies on the node having at least one planet, which the validation
			// above requires.
			Game.Assert(specialNode.Planets.Count > 0);
			planetGUID = specialNode.Planets[0].GUID;
		}
		// One transiting population entry of size 1 with the faction's major affinity. The order
		// asks for Colony state rather than Outpost.
		TransitingPopulation[] transitingPopulations = new TransitingPopulation[1]
		{
			new TransitingPopulation(empire.Faction.MajorPopulationAffinity.Affinity, 1)
		};
		OrderColonize order = new OrderColonize(hackingOperation.EmpireIndex, planetGUID, StarSystemState.Colony, transitingPopulations);
		serverPlayerController.PostOrder(order);
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		string result = Gui.HighlightText(Gui.Localize(EffectDescription));
		return result;
	}
}
