/*
 * Implements a hacking outcome that destroys a ghost colonized star system, chosen through a
 * parameter string that holds a ColonizedPlanet GUID. FillAvailableParameters offers the GUIDs of
 * every colonized planet in visible ghost systems at the target node. The two CheckParameter
 * overloads turn that string back into a planet and reject the hacker's own planets. When an
 * operation is given, they also reject systems that operation has already revealed. On the server,
 * ServerApplyEffects parses the string again and posts either a whole-system or a single-planet
 * destruction order.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class HackingOperationOutcomeDestroyGhostSystemDefinition : HackingOperationOutcomeDefinition
{
	private static readonly StaticString EffectDescription = "%HackingOperationOutcomeDestroyGhostSystemEffectDescription";

	public override bool CanTargetStarSystemNodes => true;

	public override bool CanTargetColonizedStarSystems => true;

	public override bool RequiresParameter => true;

	public override StaticString NoParameterFailureFlag => FailureFlags.CannotSelectGhostsRevealedByOperation;

	public override StaticString ParameterTooltipClass => "ColonizedPlanet";

	public override void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
	{
		StarSystemNode targetNode = HackingOperation.GetTargetNode(target);
		if (targetNode == null)
		{
			return;
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		foreach (ColonizedStarSystem value in service.GetValues(targetNode.NodePosition))
		{
			// Visibility is indexed by the hacking empire and cast to byte. A value of 1 or more
			// counts as visible, and 0 leaves the system out.
			if (value.State == StarSystemState.Ghost && (byte)value.Visibility[hackingEmpire] >= 1)
			{
				// Every colonized planet of a qualifying ghost system becomes a candidate, so a
				// system with three such planets adds three GUID strings. The list is only
				// appended to here, never cleared.
				for (int i = 0; i < value.PlanetsColonized.Count; i++)
				{
					ColonizedPlanet colonizedPlanet = value.PlanetsColonized[i];
					parameters.Add(colonizedPlanet.GUID.ToString());
				}
			}
		}
	}

	public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
	{
		base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
		GameEntityGUID entityToFind = default(GameEntityGUID);
		try
		{
			// A malformed parameter is logged and the effect is dropped without posting any order.
			entityToFind = entityToFind.ConvertFromString(parameter);
		}
		catch (Exception ex)
		{
			Game.LogError("An exception was raised when trying to parse a GUID from '{0}'", parameter);
			Game.LogException(ex);
			return;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		// If no ColonizedPlanet has this GUID, an error is logged and nothing is posted.
		if (!service.TryGetValue<ColonizedPlanet>(entityToFind, out var value))
		{
			Game.LogError("Could not find ColonizedStarSystem#{0}", entityToFind);
		}
		else if (value.ColonizedStarSystem.PlanetsColonized.Count == 1)
		{
			// When the chosen planet is the only colonized one in its system, the whole ghost
			// system is destroyed. With two or more, only that planet is destroyed. Both orders
			// carry the index of the planet's owning empire.
			OrderDestroyGhostSystem order = new OrderDestroyGhostSystem(value.Empire.Index, value.ColonizedStarSystem.GUID);
			serverPlayerController.PostOrder(order);
		}
		else
		{
			OrderDestroyGhostPlanet order2 = new OrderDestroyGhostPlanet(value.Empire.Index, value.GUID);
			serverPlayerController.PostOrder(order2);
		}
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		string text = Gui.HighlightText(Gui.Localize(EffectDescription));
		return text;
	}

	/// <summary>
	/// Overload for an existing operation, so both the owner test and the revealed-system test run.
	/// </summary>
	public override bool CheckParameter(HackingOperation hackingOperation, StaticString parameter, List<FailureInfo> failureInfos = null)
	{
		ColonizedPlanet planet = GetPlanet(parameter);
		if (planet == null)
		{
			// An unparsable or unknown GUID reports the generic Discard flag rather than a
			// specific reason.
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		if (!CheckPlanet(hackingOperation.Start.Empire, planet, hackingOperation, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Target-based overload for use before an operation exists. It passes a null operation, so
	/// CheckPlanet skips the revealed-system test.
	/// </summary>
	public override bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
	{
		ColonizedPlanet planet = GetPlanet(parameter);
		if (planet == null)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		if (!CheckPlanet(hackingEmpire, planet, null, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns null both when the string fails to parse (after logging) and when no ColonizedPlanet
	/// has that GUID. Callers treat the two cases the same.
	/// </summary>
	private ColonizedPlanet GetPlanet(StaticString parameter)
	{
		GameEntityGUID entityToFind = default(GameEntityGUID);
		try
		{
			entityToFind = entityToFind.ConvertFromString(parameter);
		}
		catch (Exception ex)
		{
			Game.LogError("An exception was raised when trying to parse a GUID from '{0}'", parameter);
			Game.LogException(ex);
			return null;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		if (!service.TryGetValue<ColonizedPlanet>(entityToFind, out var value))
		{
			return null;
		}
		return value;
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, so each call adds at most one flag.
	/// </summary>
	private bool CheckPlanet(Empire hackingEmpire, ColonizedPlanet planet, HackingOperation hackingOperation, List<FailureInfo> failureInfos = null)
	{
		if (planet.Empire == hackingEmpire)
		{
			FailureInfo.Add(FailureFlags.HackingOwnSystem, failureInfos);
			return false;
		}
		if (hackingOperation != null && hackingOperation.HasRevealedSystem(planet.ColonizedStarSystem))
		{
			FailureInfo.Add(FailureFlags.CannotSelectGhostsRevealedByOperation, failureInfos);
			return false;
		}
		return true;
	}
}
