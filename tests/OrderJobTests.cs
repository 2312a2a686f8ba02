/*
 * Builds a bare empire by hand: an entity repository and an event service whose raised events are
 * collected in a list, then only the department each test needs. Orders go through Post, which
 * checks preprocessing and runs processing, while refused orders are tested with PreprocessOrder
 * alone. The end-of-turn tests also register an end-turn service, empty recipe databases and a
 * resource whose stock lives on the empire. Before each of the empire's passes for
 * GameClientState_Turn_End they set that stock. Context gives an industry queue a location that is
 * its own stock location and shares the empire's simulation object.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Xunit;

// Orders of an empire's departments, posted through the empire as the server and the clients run them, and
// the end-of-turn passes that spend the resources in stock on the queues, first queued first.
[Collection("Databases")]
public class OrderJobTests
{
	[Fact]
	public void AResearchIsQueuedOnceAndItsBuyoutUnlocksTheTechnologyForTheEmpire()
	{
		List<GameEvent> raised = OrderJobTests.NewServices();
		// The technology has only a name and no costs.
		Databases.GetOrCreateDatabase<TechnologyDefinition>().LoadXml(new StringReader("<Datatable><TechnologyDefinition Name=\"OrderJobTestsTechnology\"/></Datatable>"));
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfScience science = new DepartmentOfScience(empire);
		empire.AddAgency(science);

		OrderQueueResearch queue = new OrderQueueResearch(0, "OrderJobTestsTechnology");
		OrderJobTests.Post(empire, queue);

		Assert.Equal(ScienceConstructibleElement.State.Queued, science.GetTechnologyState("OrderJobTestsTechnology"));
		// A technology already queued is refused a second time.
		Assert.False(empire.PreprocessOrder(new OrderQueueResearch(0, "OrderJobTestsTechnology")));
		// The buyout names the queued construction by the GUID the queue order holds after it was
		// processed, and pays with EmpireMoney.
		OrderJobTests.Post(empire, new OrderBuyoutTechnology(0, (ulong)queue.ConstructionGameEntityGUID, "EmpireMoney", true));
		Assert.True(science.IsResearched("OrderJobTestsTechnology"));
		Assert.Equal(0, science.ResearchQueue.Count);
		Assert.Contains(raised, gameEvent => gameEvent is EventTechnologyUnlocked);
	}

	[Fact]
	public void ConstructionsAreQueuedMovedAndCancelledInTheirContextsQueue()
	{
		OrderJobTests.NewServices();
		Database<ConstructibleElement> database = Databases.GetOrCreateDatabase<ConstructibleElement>();
		// The two elements differ in category as well as name.
		database.Touch(new ConstructibleElement { Name = "OrderJobTestsFirst", Category = "OrderJobTestsA" });
		database.Touch(new ConstructibleElement { Name = "OrderJobTestsSecond", Category = "OrderJobTestsB" });
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfIndustry industry = new DepartmentOfIndustry(empire);
		empire.AddAgency(industry);
		Context context = new Context(new GameEntityGUID(801UL), empire, empire.SimulationObject);
		Services.GetService<IGameEntityRepositoryService>().Register(context);
		// The context needs a queue of its own before construction orders can target it.
		industry.AddQueueTo(context);
		OrderQueueConstruction first = new OrderQueueConstruction(0, context.GUID, "OrderJobTestsFirst", context.GUID);
		OrderQueueConstruction second = new OrderQueueConstruction(0, context.GUID, "OrderJobTestsSecond", context.GUID);

		OrderJobTests.Post(empire, first);
		OrderJobTests.Post(empire, second);
		// Moving the second construction to index 0 puts it at the head of the queue.
		OrderJobTests.Post(empire, new OrderMoveConstruction(0, context.GUID, second.ConstructionGameEntityGUID, 0));

		ConstructionQueue queue = industry.GetConstructionQueue(context.GUID);
		Assert.Equal(second.ConstructionGameEntityGUID, queue.Peek().GUID);
		// A name missing from the database is refused at preprocessing.
		Assert.False(empire.PreprocessOrder(new OrderQueueConstruction(0, context.GUID, "OrderJobTestsUnknown", context.GUID)));
		OrderJobTests.Post(empire, new OrderCancelConstruction(0, context.GUID, second.ConstructionGameEntityGUID));
		Assert.Equal(1, queue.Count);
		// After the cancel only the first construction is left, and it is back at the head.
		Assert.Equal(first.ConstructionGameEntityGUID, queue.Peek().GUID);
	}

	[Fact]
	public void AnInjuredHeroLeavesItsFleetAndCannotBeAssignedUntilHealed()
	{
		OrderJobTests.NewServices();
		IGameEntityRepositoryService repository = Services.GetService<IGameEntityRepositoryService>();
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfEducation education = new DepartmentOfEducation(empire);
		empire.AddAgency(education);
		empire.AddAgency(new DepartmentOfDefense(empire));
		// The hero is recruited into the education department before any order names it.
		Hero hero = new Hero(null, new GameEntityGUID(802UL), null, 1, 1);
		hero.Empire = empire;
		repository.Register(hero);
		education.RecruitHero(hero);
		Fleet fleet = new Fleet(new GameEntityGUID(803UL));
		fleet.Empire = empire;
		repository.Register(fleet);

		OrderJobTests.Post(empire, new OrderAssignHero(0, hero, fleet));
		Assert.Same(hero, fleet.AssignedHero);
		OrderJobTests.Post(empire, new OrderInjureHero(0, hero, true));

		Assert.Null(fleet.AssignedHero);
		// While injured the hero cannot be assigned; after healing, the same assignment passes
		// preprocessing.
		Assert.False(empire.PreprocessOrder(new OrderAssignHero(0, hero, fleet)));
		OrderJobTests.Post(empire, new OrderHealHero(0, hero.GUID));
		Assert.True(empire.PreprocessOrder(new OrderAssignHero(0, hero, fleet)));
	}

	[Fact]
	public void ALawIsActivatedOnceForItsDurationAndCancellingItRemovesIt()
	{
		OrderJobTests.NewServices();
		// Duration 5 becomes the active law's RemainingTurns.
		Databases.GetOrCreateDatabase<LawDefinition>().Touch(new LawDefinition { Name = "OrderJobTestsLaw", Duration = 5 });
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfDomesticAffairs domesticAffairs = new DepartmentOfDomesticAffairs(empire);
		empire.AddAgency(domesticAffairs);
		OrderActivateLaw activate = new OrderActivateLaw(0, "OrderJobTestsLaw");

		OrderJobTests.Post(empire, activate);

		Assert.Equal(5, Assert.Single(domesticAffairs.Senate.ActiveLaws).RemainingTurns);
		// A law already active is refused a second activation.
		Assert.False(empire.PreprocessOrder(new OrderActivateLaw(0, "OrderJobTestsLaw")));
		// The cancel names the law by the LawGUID the activate order holds after processing.
		OrderJobTests.Post(empire, new OrderCancelLaw(0, activate.LawGUID, true, false));
		Assert.Empty(domesticAffairs.Senate.ActiveLaws);
	}

	[Fact]
	public void ProductionCompletesTheFirstConstructionAndCarriesTheRestToTheNext()
	{
		List<GameEvent> raised = OrderJobTests.NewStockServices();
		Database<ConstructibleElement> database = Databases.GetOrCreateDatabase<ConstructibleElement>();
		// Both constructions cost 100 of the test resource.
		database.Touch(new ConstructibleElement { Name = "TurnPassTestsFirst", Category = "TurnPassTestsA", Costs = new ICost[] { new ConstructionCost("TurnPassTestsResource", 100f, false, false) } });
		database.Touch(new ConstructibleElement { Name = "TurnPassTestsSecond", Category = "TurnPassTestsB", Costs = new ICost[] { new ConstructionCost("TurnPassTestsResource", 100f, false, false) } });
		Empire empire = OrderJobTests.NewEmpireWithStock();
		DepartmentOfIndustry industry = new DepartmentOfIndustry(empire);
		empire.AddAgency(industry);
		Steps.Run(industry.Initialize());
		Context context = new Context(new GameEntityGUID(951UL), empire, empire.SimulationObject);
		Services.GetService<IGameEntityRepositoryService>().Register(context);
		industry.AddQueueTo(context);
		OrderJobTests.Post(empire, new OrderQueueConstruction(0, context.GUID, "TurnPassTestsFirst", context.GUID));
		OrderQueueConstruction second = new OrderQueueConstruction(0, context.GUID, "TurnPassTestsSecond", context.GUID);
		OrderJobTests.Post(empire, second);

		// With 150 in stock the first construction takes 100 and completes, and the other 50 goes
		// into the second one's stock.
		OrderJobTests.EndTurn(empire, 150f);

		ConstructionQueue queue = industry.GetConstructionQueue(context.GUID);
		Assert.Equal(1, queue.Count);
		Assert.Equal(second.ConstructionGameEntityGUID, queue.Peek().GUID);
		Assert.Equal(50f, queue.Peek().CurrentStocks[0].Stock);
		Assert.Contains(raised, gameEvent => gameEvent is EventConstructionCompleted);
		// With 80 in stock the second needs 100 - 50 = 50 more and completes, leaving 80 - 50 = 30
		// in the empire's stock.
		OrderJobTests.EndTurn(empire, 80f);
		Assert.Equal(0, queue.Count);
		Assert.Equal(30f, empire.GetPropertyValue("TurnPassTestsStock"));
	}

	[Fact]
	public void ResearchPointsResearchTheQueuedTechnologiesInOrder()
	{
		List<GameEvent> raised = OrderJobTests.NewStockServices();
		Database<TechnologyDefinition> technologies = Databases.GetOrCreateDatabase<TechnologyDefinition>();
		// The first technology costs 100 and the second 50.
		technologies.Touch(new TechnologyDefinition { Name = "TurnPassTestsFirstTechnology", Costs = new ICost[] { new ConstructionCost("TurnPassTestsResource", 100f, false, false) } });
		technologies.Touch(new TechnologyDefinition { Name = "TurnPassTestsSecondTechnology", Costs = new ICost[] { new ConstructionCost("TurnPassTestsResource", 50f, false, false) } });
		Empire empire = OrderJobTests.NewEmpireWithStock();
		DepartmentOfScience science = new DepartmentOfScience(empire);
		empire.AddAgency(science);
		Steps.Run(science.Initialize());
		OrderJobTests.Post(empire, new OrderQueueResearch(0, "TurnPassTestsFirstTechnology"));
		OrderJobTests.Post(empire, new OrderQueueResearch(0, "TurnPassTestsSecondTechnology"));

		// 60 points leave the first technology in progress at 60 of 100.
		OrderJobTests.EndTurn(empire, 60f);

		Assert.Equal(ScienceConstructibleElement.State.InProgress, science.GetTechnologyState("TurnPassTestsFirstTechnology"));
		// 70 points give the first the 40 it lacks; the other 30 go to the second, which is then
		// the first research in progress.
		OrderJobTests.EndTurn(empire, 70f);
		Assert.True(science.IsResearched("TurnPassTestsFirstTechnology"));
		Assert.Equal(30f, science.ResearchesInProgress[0].CurrentStocks[0].Stock);
		Assert.Contains(raised, gameEvent => gameEvent is EventTechnologyUnlocked);
	}

	private static List<GameEvent> NewStockServices()
	{
		List<GameEvent> raised = OrderJobTests.NewServices();
		Services.AddService<IEndTurnService>(new EndTurnService());
		Databases.GetOrCreateDatabase<RecipeIngredientDefinition>();
		Databases.GetOrCreateDatabase<RecipeSpecialEffectDefinition>();
		Databases.GetOrCreateDatabase<RecipeSlotDefinition>();
		// The resource's stock is read from TurnPassTestsStock at the path ".", the property the
		// empire's descriptor adds.
		Databases.GetOrCreateDatabase<ResourceDefinition>().LoadXml(new StringReader("<Datatable><ResourceDefinition Name=\"TurnPassTestsResource\"><ResourceLocation Path=\".\" ResourceStockPropertyName=\"TurnPassTestsStock\" NetResourcePropertyName=\"TurnPassTestsNet\"/></ResourceDefinition></Datatable>"));
		return raised;
	}

	// An empire whose resource stock is kept on itself, with a treasury to spend it.
	private static Empire NewEmpireWithStock()
	{
		Empire empire = OrderJobTests.NewEmpire();
		SimulationDescriptor stocks = new SimulationDescriptor("TurnPassTestsStocks", "TurnPassTests");
		// The stock property starts at zero; EndTurn sets its base value before each pass.
		stocks.SimulationPropertyDescriptors = new SimulationPropertyDescriptor[] { new SimulationPropertyDescriptor("TurnPassTestsStock", 0f) { IsSealed = true } };
		empire.AddDescriptor(stocks);
		DepartmentOfTheTreasury treasury = new DepartmentOfTheTreasury(empire);
		empire.AddAgency(treasury);
		Steps.Run(treasury.Initialize());
		return empire;
	}

	private static void EndTurn(Empire empire, float stock)
	{
		// The stock the pass may spend is set this turn; any stock left by an earlier pass is
		// replaced, not added to.
		empire.SetPropertyBaseValue("TurnPassTestsStock", stock);
		// Refreshed after the base value changes and before the passes run, which spend the stock.
		empire.Refresh();
		Steps.Run(empire.DoPasses("GameClientState_Turn_End"));
	}

	private static List<GameEvent> NewServices()
	{
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		EventService eventService = new EventService();
		Services.AddService<IEventService>(eventService);
		List<GameEvent> raised = new List<GameEvent>();
		// Every event raised from now on is collected in the list the tests search.
		eventService.EventRaised += (sender, e) => raised.Add(e.RaisedEvent);
		return raised;
	}

	private static Empire NewEmpire()
	{
		Empire empire = new Empire(new GameEntityGUID(800UL), "OrderJobTestsEmpire", null, 0);
		// Index 0 matches the empire index every order in these tests is built with.
		empire.Index = 0;
		return empire;
	}

	// The server accepts the order, then the client applies it.
	internal static void Post(Empire empire, Cyrotor.Unity.Game.Order order)
	{
		// A refused order fails the test here rather than being processed anyway.
		Assert.True(empire.PreprocessOrder(order));
		// The steps ProcessOrder returns are run through Steps.Run, so the assertions after Post
		// see the order's effect.
		Steps.Run(empire.ProcessOrder(order));
	}

	// A construction context whose simulation object pays for its production and stocks it.
	internal class Context : IGameEntity, IConstructibleContext
	{
		/// <summary>
		/// The empire's own simulation object is passed in, so the construction is paid from the
		/// empire's stock.
		/// </summary>
		public Context(GameEntityGUID guid, Empire empire, SimulationObject simulationObject)
		{
			this.GUID = guid;
			this.Empire = empire;
			this.SimulationObject = simulationObject;
		}

		public GameEntityGUID GUID { get; private set; }

		public Empire Empire { get; private set; }

		public StaticString[] ConstructibleCategories
		{
			get
			{
				// No categories of its own; each call returns a new empty array.
				return new StaticString[0];
			}
		}

		public SimulationObject SimulationObject { get; private set; }

		public SimulationObject StockLocationSimulationObject
		{
			get
			{
				// The stock location is the context itself, on the same simulation object that
				// pays for the production.
				return this.SimulationObject;
			}
		}

		public IGameEntity StockLocation
		{
			get
			{
				return this;
			}
		}
	}
}
