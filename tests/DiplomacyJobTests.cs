using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// Diplomacy between the two major empires of a game played from the start, through the diplomacy screen.
[Collection("Start")]
public class DiplomacyJobTests
{
	[Fact]
	public void TwoMajorsMeetWhenTheirFleetsSeeEachOtherThenAWarDeclaredOnTheScreenEndsInATruce()
	{
		List<string> steps = new List<string>();
		EconomyJobTests.Play(8, (turn, us) =>
		{
			Empire them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			DiplomaticRelation relation = us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them);
			Fleet ours = us.GetAgency<DepartmentOfDefense>().Fleets[0];
			Fleet theirs = them.GetAgency<DepartmentOfDefense>().Fleets[0];
			IDiplomaticWarRepositoryService wars = Services.GetService<IDiplomaticWarRepositoryService>();
			WarInstance war;
			wars.TryGetWarInstanceOpposingEmpires(us, them, out war);
			NegotiationModalWindow window = DiplomacyJobTests.ClickTheirSector(them);
			if (relation.State.Name == DiplomaticRelationState.Names.Major.Unknown)
			{
				Assert.True(theirs.Visibility.GetLayer(us) < EntityVisibility.Layer.Visible && ours.Visibility.GetLayer(them) < EntityVisibility.Layer.Visible);
				Assert.Null(window);
				if (!ours.Position.IsInMovement)
				{
					DiplomacyJobTests.MoveToward(ours, theirs);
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
			}
			else if (war != null && war.ForceTruce == null)
			{
				// A won battle's war exhaust: the player's side leads the war.
				war.GetWarGroup(us.Index).WarExhaust = 10f;
				window.SendMessage("OnForceTruceCb");
			}
			else if (war != null)
			{
				// The other empire's answer, which is the AI's to make.
				QuestJobTests.Harness.Post(new OrderAnswerForceTruce(war, ForceTruce.State.Accepted));
			}

			Gui.GuiService.HideWindow(window);
		});

		Assert.Equal(new string[] { "DiplomaticRelationStateColdWar:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "DiplomaticRelationStateWar:MoneyExchange,MoneyExchange", "DiplomaticRelationStateTruce:DeclareWar,AskAlliance,MoneyExchange,MoneyExchange" }, steps.GetRange(0, 4).ToArray());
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

	// Sends the fleet to the node it may reach that is nearest to the other fleet, as a click on the galaxy does.
	private static void MoveToward(Fleet fleet, Fleet target)
	{
		IPathfindingService pathfinding = Services.GetService<IPathfindingService>();
		GalaxyPath best = null;
		float bestDistance = float.MaxValue;
		foreach (GameNode node in ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes)
		{
			GalaxyPath path = (node.NodePosition != fleet.Position.NextValidNodePosition) ? pathfinding.FindPath(fleet, fleet.Position.NextValidNodePosition, node.NodePosition, new PathfindingRequestSettings(fleet, PathfindingFlags.Default)) : null;
			float distance = GalaxyPosition.Distance(node.GalaxyPosition, target.GalaxyPosition);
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
