using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// Diplomacy between the two major empires of a game played from the start, through the diplomacy screen.
[Collection("Start")]
public class DiplomacyJobTests
{
	[Fact]
	public void TwoMajorsMeetWhenTheySeeEachOtherThenAWarDeclaredOnTheScreenAndFoughtOnTheGroundEndsInATruce()
	{
		List<string> steps = new List<string>();
		EconomyJobTests.Play(9, (turn, us) =>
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
			Fleet ours = us.GetAgency<DepartmentOfDefense>().Fleets[0];
			ColonizedStarSystem home = them.GetAgency<DepartmentOfTheInterior>().HomeSystem;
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
			List<string> terms = window.AvailableTerms.ConvertAll(term => term.Name.ToString());
			steps.Add(relation.State.Name + ":" + string.Join(",", terms));
			if (relation.State.Name == DiplomaticRelationState.Names.Major.ColdWar)
			{
				Assert.Equal(DiplomaticRelationState.Names.Major.ColdWar, them.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(us).State.Name);
				window.SendMessage("OnSelectTerm", window.AvailableTerms.Find(term => term.Name == "DeclareWar"));
				window.SendMessage("OnProposeCb");
				// Troopships over their home, as the battle tests bring them (their 60 men outnumber its 40 defenders).
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignTroopship"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(us.Index, home.NodePosition, designs));
			}
			else if (war != null && war.GetWarGroup(us.Index).WarExhaust == war.GetWarGroup(them.Index).WarExhaust)
			{
				// No battle yet: the server refuses a truce, and the troopships invade their home as the fleet's ground battle button does.
				window.SendMessage("OnForceTruceCb");
				DepartmentOfDefense defense = us.GetAgency<DepartmentOfDefense>();
				EntityActionDefinition groundBattle = EntityActionDefinition.GetEntityActionDefinition(new StaticString("GroundBattleStarSystemAction"));
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(them.Index, groundBattle, home, groundBattle.BuildEntityActionContext(home, defense.Fleets[defense.Fleets.Count - 1])));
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

			Gui.GuiService.HideWindow(window);
		});

		Assert.Equal(new string[] { "DiplomaticRelationStateColdWar:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "exhaust:True", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "DiplomaticRelationStateTruce:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange" }, steps.GetRange(0, 6).ToArray());
	}

	// Clicks the other empire's sector of the diplomacy screen; the negotiation window when it opens.
	private static NegotiationModalWindow ClickTheirSector(Empire them)
	{
		DiplomacyScreen screen = Gui.GuiService.GetWindow<DiplomacyScreen>(true);
		Gui.GuiService.ShowWindow(screen);
		EmpireSector sector = screen.EmpireSectorsContainer.GetChildren<EmpireSector>(true).Find(candidate => candidate.InspectedGuiEmpire.Empire == them);
		sector.SendMessage("OnClickSectorCb");
		NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>(false);
		Gui.GuiService.HideWindow(screen);
		return (window != null && window.Shown) ? window : null;
	}

	// Sends the fleet to the node it may reach that is nearest to the target, as a click on the galaxy does.
	private static void MoveToward(Fleet fleet, GalaxyPosition target)
	{
		IPathfindingService pathfinding = Services.GetService<IPathfindingService>();
		GalaxyPath best = null;
		float bestDistance = float.MaxValue;
		foreach (GameNode node in ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes)
		{
			GalaxyPath path = (node.NodePosition != fleet.Position.NextValidNodePosition) ? pathfinding.FindPath(fleet, fleet.Position.NextValidNodePosition, node.NodePosition, new PathfindingRequestSettings(fleet, PathfindingFlags.Default)) : null;
			float distance = GalaxyPosition.Distance(node.GalaxyPosition, target);
			if (path != null && distance < bestDistance)
			{
				best = path;
				bestDistance = distance;
			}
		}

		EntityActionDefinition goTo = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
		EconomyJobTests.PostAsThePlayer(new OrderEntityAction(fleet.Empire.Index, goTo, fleet, goTo.BuildEntityActionContext(fleet, new object[] { best })));
	}
}
