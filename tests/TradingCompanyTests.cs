/*
 * Plays eleven turns through the game's screens so that one empire founds a trading company and
 * earns from its route. The turn callback works as a small state machine over captured locals:
 * turns 0 and 1 prepare a super colonizer and queue the headquarters, turn 2 reads the economy
 * screen's company list and the home system's refusal of a subsidiary, later turns steer the
 * colonizer's fleet to a free neighbouring system and colonize it, then queue a subsidiary there,
 * and once the company has one route each turn records money and income. The helpers find screen
 * items and their failure reasons by name.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Xunit;

/// <summary>
/// Tests in this collection run one after another, since each plays a game through shared global
/// screens and services.
/// </summary>
[Collection("Start")]
public class TradingCompanyTests
{
	// The player queues a headquarters from the home system's list, where a subsidiary is then refused
	// for the headquarters, and founds a second system beside home with the hangar's super colonizer;
	// there the headquarters is refused for the maximum, and the subsidiary queued makes a route whose
	// income goes into the money each turn.
	[Fact]
	public void AHeadquartersFoundsACompanyWhoseRouteToASubsidiaryBringsMoneyEachTurn()
	{
		// These locals carry state from one turn's callback to the next and out to the asserts.
		Ship superColonizer = null;
		StarSystemNode target = null;
		List<string> companyLines = null;
		List<string> refusal = null;
		List<string> homeRefusal = null;
		List<float> moneyGains = new List<float>();
		List<float> netIncomes = new List<float>();
		float routeIncome = 0f;
		float money = 0f;
		EconomyJobTests.Play(11, (turn, empire) =>
		{
			DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
			DepartmentOfCommerce commerce = empire.GetAgency<DepartmentOfCommerce>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}
			if (turn == 1)
			{
				StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
				// Queues the headquarters in the home system; Click first asserts the item is
				// enabled.
				TradingCompanyTests.Click(screen, "StarSystemImprovementTradingCompanyHeadquarters");
				StarSystemHangarPanel hangarPanel = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
				// The first ship in the hangar is taken as the super colonizer; selecting it and
				// creating a fleet puts it in a fleet that later turns find by this ship.
				ShipItem shipItem = hangarPanel.ShipTable.GetChildren<ShipItem>(false)[0];
				superColonizer = shipItem.GuiShip.Ship;
				shipItem.SelectionToggle.State = true;
				shipItem.gameObject.SendMessage("OnSwitchCb", null);
				hangarPanel.gameObject.SendMessage("OnCreateFleetCb", null);
				screen.SendMessage("OnTitleCloseCb", null);
				return;
			}
			// Turn 2 does not return, so the checks below also run on it; the fleet branch waits
			// for turn 3.
			if (turn == 2)
			{
				companyLines = TradingCompanyTests.CompanyLines();
				StarSystemScreen home = StarSystemScreenTests.OpenTheHomeSystem(empire);
				// With the headquarters queued at home, a subsidiary there is refused; its reasons
				// are kept for the asserts.
				homeRefusal = TradingCompanyTests.Refusal(home, "StarSystemImprovementTradingCompanySubsidiary");
				home.SendMessage("OnTitleCloseCb", null);
			}
			// Null once no fleet holds the ship, which lets control reach the branches for the
			// second system.
			Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets.FirstOrDefault(candidate => candidate.Ships.Contains(superColonizer));
			if (fleet != null && turn >= 3)
			{
				// Beside home, where no one else has settled (the pirates settle at the third turn).
				if (target == null || TradingCompanyTests.Settled(target))
				{
					// A neighbour of the first colonized system that has planets and that no
					// empire holds; First throws if there is none.
					target = interior.ColonizedStarSystems[0].Node.GetNeighbours(empire).OfType<StarSystemNode>().First(node => node.Planets.Count > 0 && !TradingCompanyTests.Settled(node));
					DiplomacyJobTests.MoveWithTheFleetCursor(fleet, target);
				}
				else if (fleet.NodePosition == target.NodePosition)
				{
					// Once the fleet sits on the target node, the super colonize action is posted
					// on its first planet, each turn until the fleet is gone.
					EntityActionDefinition superColonize = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
					EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, superColonize, fleet, new EntityActionContext_Planet(target.Planets[0])));
				}
			}
			else if (interior.ColonizedStarSystems.Count == 2 && refusal == null)
			{
				StarSystemScreen screen = TradingCompanyTests.Open(interior.ColonizedStarSystems[1]);
				// The empire already has its headquarters, so here it is refused for the maximum
				// reached; the subsidiary is then queued.
				refusal = TradingCompanyTests.Refusal(screen, "StarSystemImprovementTradingCompanyHeadquarters");
				TradingCompanyTests.Click(screen, "StarSystemImprovementTradingCompanySubsidiary");
				screen.SendMessage("OnTitleCloseCb", null);
			}
			else if (commerce.TradingCompanies.Count == 1 && commerce.TradingCompanies[0].TradingRoutes.Count == 1)
			{
				// The first pass only stores a baseline, since money starts at 0; each later pass
				// records the change since the previous turn.
				if (money > 0f)
				{
					moneyGains.Add(empire.GetPropertyValue("EmpireMoney") - money);
				}
				money = empire.GetPropertyValue("EmpireMoney");
				netIncomes.Add(empire.GetPropertyValue("NetEmpireMoney"));
				// The route's income is read from the first item of its resource income.
				routeIncome = commerce.TradingCompanies[0].TradingRoutes[0].ResourceIncome.Items[0].Amount;
				// The empire's income is its systems' and the route's.
				Assert.Equal(routeIncome, empire.GetPropertyValue("NetEmpireMoney") - empire.SimulationObject.Children.Sum(child => child.GetPropertyValue("NetEmpireMoney")));
			}
		});
		// Only one company is listed at turn 2.
		Assert.Equal(1, companyLines.Count);
		Assert.Contains("MaximumNumberOfTradingCompanyHeadquartersReached", refusal);
		Assert.Contains("InvalidColonizedStarSystemWithTradingCompanyHeadquarters", homeRefusal);
		Assert.True(routeIncome > 0f);
		Assert.NotEmpty(moneyGains);
		// A turn's gain matches the net income read the turn before: with incomes a, b, c and
		// gains g1, g2, g1 = a and g2 = b, so Take drops the last income.
		Assert.Equal(netIncomes.Take(moneyGains.Count), moneyGains);
	}

	private static bool Settled(GameNode node)
	{
		// An empire without an interior agency counts as holding nothing; systems and nodes are
		// compared by position.
		return ((Game)Services.GetService<IGameService>().Game).Empires.Any(empire => empire.GetAgency<DepartmentOfTheInterior>() != null && empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems.Any(system => system.NodePosition == node.NodePosition));
	}

	// The user opens the economy screen from the control banner; its trading companies panel lists the companies.
	private static List<string> CompanyLines()
	{
		// The toggle is switched on to open the screen and switched again after reading, which
		// assumes the screen starts closed.
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is EconomyScreen);
		toggle.Toggle.Switch();
		TradeCompaniesPanel panel = toggle.Screen.GetComponentsInChildren<TradeCompaniesPanel>(true)[0];
		// Refreshed at once so the table holds a line for each current company.
		panel.RefreshNow();
		List<string> lines = panel.TradeCompanyLinesTable.GetChildren<TradeCompanyLine>(false).Select(line => line.CompanyName.Text).ToList();
		toggle.Toggle.Switch();
		return lines;
	}

	private static StarSystemScreen Open(ColonizedStarSystem system)
	{
		// Asks the system's label on the map for its management view, which brings up the system
		// screen returned below.
		Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(label => label.GameNode == system.Node).gameObject.SendMessage("OnRequestManagementView", null);
		return Gui.GuiService.GetWindow<StarSystemScreen>(true);
	}

	private static StarSystemConstructibleItem Item(StarSystemScreen screen, string name)
	{
		// Looks in the first constructible panel only; First throws if no item has the name.
		return screen.GetComponentsInChildren<StarSystemConstructiblePanel>(true)[0].ConstructibleTable.GetChildren<StarSystemConstructibleItem>(false).First(candidate => candidate.GuiConstructible.Name == name);
	}

	// The item is shown disabled, with its reasons.
	private static List<string> Refusal(StarSystemScreen screen, string name)
	{
		StarSystemConstructibleItem item = TradingCompanyTests.Item(screen, name);
		Assert.False(item.AgeTransform.Enable);
		// Each failure's flag as text, such as the maximum reached reason checked in the test.
		return item.FailureInfosProvider.FailureInfos.Select(failure => failure.Flag.ToString()).ToList();
	}

	private static void Click(StarSystemScreen screen, string name)
	{
		StarSystemConstructibleItem item = TradingCompanyTests.Item(screen, name);
		Assert.True(item.AgeTransform.Enable);
		// The click message queues the item for construction.
		item.gameObject.SendMessage("OnClickCb", null);
	}
}
