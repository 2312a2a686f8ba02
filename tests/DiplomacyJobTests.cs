using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// Diplomacy between the two major empires of a game played from the start, through the diplomacy screen.
[Collection("Start")]
public class DiplomacyJobTests
{
	[Fact]
	public void TwoMajorsMeetThenAtWarTroopshipsPathIntoTheirTerritoryAndInvadeAndTheForcedTrucesTributesArePaidUntilItEnds()
	{
		List<string> steps = new List<string>();
		ColonizedStarSystem home = null;
		Fleet troopships = null;
		string state = null;
		float tributePerTurn = 0f;
		Dictionary<int, float> theirMoney = new Dictionary<int, float>();
		EconomyJobTests.Play(13, (turn, us) =>
		{
			Game game = (Game)Services.GetService<IGameService>().Game;
			Empire them = game.Empires[1];
			if (turn == 0)
			{
				// The other empire settles its home with its mothership, which is the AI's move.
				Fleet mothership = them.GetAgency<DepartmentOfDefense>().Fleets[0];
				EntityActionDefinition superColonize = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(them.Index, superColonize, mothership, new EntityActionContext_Planet(((StarSystemNode)game.Galaxy.GetGameNode(mothership.NodePosition)).Planets[0])));
				return;
			}

			DiplomaticRelation relation = us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them);
			DepartmentOfDefense defense = us.GetAgency<DepartmentOfDefense>();
			Fleet ours = defense.Fleets[0];
			home = home ?? them.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			theirMoney[turn] = them.GetPropertyValue("EmpireMoney");
			WarInstance war;
			Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires(us, them, out war);
			NegotiationModalWindow window = DiplomacyJobTests.ClickTheirSector(them);
			if (relation.State.Name == DiplomaticRelationState.Names.Major.Unknown)
			{
				Assert.True(home.Visibility.GetLayer(us) < EntityVisibility.Layer.Visible);
				Assert.Null(window);
				if (!ours.Position.IsInMovement)
				{
					DiplomacyJobTests.MoveToward(ours, game.Galaxy.GetGameNode(home.NodePosition).GalaxyPosition);
				}
				return;
			}

			Assert.NotNull(window);
			Assert.NotNull(Gui.GuiWrapperProviderService.GetGuiEmpire(them).GuiFaction.AffinityVisualGuiElement);
			List<string> terms = window.AvailableTerms.FindAll(term => string.IsNullOrEmpty(term.FailureInfos)).ConvertAll(term => term.Name.ToString());
			if (state != relation.State.Name + ":" + string.Join(",", terms))
			{
				state = relation.State.Name + ":" + string.Join(",", terms);
				steps.Add(state);
			}
			if (relation.State.Name == DiplomaticRelationState.Names.Major.ColdWar && war == null && troopships == null)
			{
				Assert.Equal(DiplomaticRelationState.Names.Major.ColdWar, them.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(us).State.Name);
				window.AvailableTermsTable.GetChildren<TermLine>(false).Find(line => line.GuiTerm.Name == "DeclareWar").SendMessage("OnSelectTermCb", null);
				window.SendMessage("OnProposeCb");
			}
			else if (war != null && defense.Fleets.Count == 1)
			{
				// Troopships next to their home, on a node of their territory or of nobody's (their 80 men outnumber its 40 defenders, with men left to land once the first wave has fallen).
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignTroopship"), 4);
				GameNode edge = home.Node.Links.Select(link => link.ExtremityPosition1 == home.NodePosition ? link.ExtremityNode2 : link.ExtremityNode1).First(node => node.SystemWhichInfluences == null || node.SystemWhichInfluences.Empire == them);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(us.Index, edge.NodePosition, designs));
			}
			else if (war != null && troopships == null)
			{
				// At war their borders let the troopships in: the path a click on their home gives.
				troopships = defense.Fleets[defense.Fleets.Count - 1];
				GalaxyPath path = Services.GetService<IPathfindingService>().FindPath(troopships, troopships.Position.NextValidNodePosition, home.NodePosition, new PathfindingRequestSettings(troopships, PathfindingFlags.Default));
				Assert.NotNull(path);
				DiplomacyJobTests.MoveWithTheFleetCursor(troopships, home.Node);
			}
			else if (war != null && war.GetWarGroup(us.Index).WarExhaust == war.GetWarGroup(them.Index).WarExhaust)
			{
				// No battle yet: the server refuses a truce, and the troopships over their home invade it from the fleet's ground battle button.
				Assert.Equal(home.NodePosition, troopships.NodePosition);
				window.SendMessage("OnForceTruceCb");
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
				BattleTests.Press<FleetActionButtonGroundBattle>(troopships);
			}
			else if (war != null && war.ForceTruce == null)
			{
				// The battle's war points have given the player's side the lead in war exhaust.
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
				steps.Add("exhaust:" + (war.GetWarGroup(us.Index).WarExhaust > war.GetWarGroup(them.Index).WarExhaust));
				window.SendMessage("OnForceTruceCb");
			}
			else if (war != null)
			{
				// The other empire's answer, which is the AI's to make.
				QuestJobTests.Harness.Post(new OrderAnswerForceTruce(war, ForceTruce.State.Accepted));
			}
			else if (relation.State.Name == DiplomaticRelationState.Names.Major.Truce)
			{
				// Each turn end, the tribute moved from their treasury (their home captured, they earn nothing).
				DiplomaticTribute tribute = Assert.Single(Services.GetService<IDiplomaticTributeService>().EnumerateDiplomaticTributes(null));
				Assert.Same(them, tribute.EmpireWhichProvides);
				tributePerTurn = tribute.ResourceAmountPerTurn;
				steps.Add("paid:" + (theirMoney[turn - 1] - theirMoney[turn] == tributePerTurn) + ":" + tribute.RemainingDuration + " turns left");
			}
			else if (tributePerTurn > 0f)
			{
				// The last turn's tribute ended the truce.
				Assert.Empty(Services.GetService<IDiplomaticTributeService>().EnumerateDiplomaticTributes(null));
				steps.Add("paid:" + (theirMoney[turn - 1] - theirMoney[turn] == tributePerTurn));
				tributePerTurn = -1f;
			}

			Gui.GuiService.HideWindow(window);
		});

		Assert.Equal(new string[] { "DiplomaticRelationStateColdWar:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "exhaust:True", "DiplomaticRelationStateTruce:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange", "paid:True:2 turns left", "paid:True:1 turns left", "DiplomaticRelationStateColdWar:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange", "paid:True" }, steps.ToArray());
	}

	// Clicks the other empire's sector of the diplomacy screen; the negotiation window when it opens.
	internal static NegotiationModalWindow ClickTheirSector(Empire them)
	{
		DiplomacyScreen screen = DiplomacyJobTests.ToggleTheDiplomacyScreen();
		if (!screen.Shown)
		{
			// The banner keeps the screen closed until a major empire is met.
			return null;
		}
		EmpireSector sector = screen.EmpireSectorsContainer.GetChildren<EmpireSector>(true).Find(candidate => candidate.InspectedGuiEmpire.Empire == them);
		sector.SendMessage("OnClickSectorCb");
		NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>(false);
		if (screen.Shown)
		{
			DiplomacyJobTests.ToggleTheDiplomacyScreen();
		}
		return (window != null && window.Shown) ? window : null;
	}

	// The user opens, or closes, the diplomacy screen with its control banner toggle.
	internal static DiplomacyScreen ToggleTheDiplomacyScreen()
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is DiplomacyScreen);
		toggle.Toggle.Switch();
		return (DiplomacyScreen)toggle.Screen;
	}

	// Sends the fleet to the node it may reach that is nearest to the target, with the fleet cursor.
	internal static void MoveToward(Fleet fleet, GalaxyPosition target)
	{
		IPathfindingService pathfinding = Services.GetService<IPathfindingService>();
		GameNode best = null;
		float bestDistance = float.MaxValue;
		foreach (GameNode node in ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes)
		{
			GalaxyPath path = (node.NodePosition != fleet.Position.NextValidNodePosition) ? pathfinding.FindPath(fleet, fleet.Position.NextValidNodePosition, node.NodePosition, new PathfindingRequestSettings(fleet, PathfindingFlags.Default)) : null;
			float distance = GalaxyPosition.Distance(node.GalaxyPosition, target);
			if (path != null && distance < bestDistance)
			{
				best = node;
				bestDistance = distance;
			}
		}

		DiplomacyJobTests.MoveWithTheFleetCursor(fleet, best);
	}

	// The player selects the fleet on the galaxy and right-clicks the node with the fleet cursor.
	internal static void MoveWithTheFleetCursor(Fleet fleet, GameNode node)
	{
		FleetsScreenTests.OpenTheFleetsScreen(fleet);
		UnityEngine.GameObject nodeObject;
		Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(node.GUID, out nodeObject);
		Cyrotor.Unity.View.CursorTarget[] targets = new Cyrotor.Unity.View.CursorTarget[] { nodeObject.GetComponent<Cyrotor.Unity.View.CursorTarget>() };
		object cursor = Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor;
		HackingJobTests.Call(cursor, "OnCursorDown", Cyrotor.Unity.View.MouseButton.Right, targets);
		HackingJobTests.Call(cursor, "OnCursorUp", Cyrotor.Unity.View.MouseButton.Right, targets);
	}
}
