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

// Orders of an empire's departments, posted through the empire as the server and the clients run them.
[Collection("Databases")]
public class OrderJobTests
{
	[Fact]
	public void AResearchIsQueuedOnceAndItsBuyoutUnlocksTheTechnologyForTheEmpire()
	{
		List<GameEvent> raised = OrderJobTests.NewServices();
		Databases.GetOrCreateDatabase<TechnologyDefinition>().LoadXml(new StringReader("<Datatable><TechnologyDefinition Name=\"OrderJobTestsTechnology\"/></Datatable>"));
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfScience science = new DepartmentOfScience(empire);
		empire.AddAgency(science);

		OrderQueueResearch queue = new OrderQueueResearch(0, "OrderJobTestsTechnology");
		OrderJobTests.Post(empire, queue);

		Assert.Equal(ScienceConstructibleElement.State.Queued, science.GetTechnologyState("OrderJobTestsTechnology"));
		Assert.False(empire.PreprocessOrder(new OrderQueueResearch(0, "OrderJobTestsTechnology")));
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
		database.Touch(new ConstructibleElement { Name = "OrderJobTestsFirst", Category = "OrderJobTestsA" });
		database.Touch(new ConstructibleElement { Name = "OrderJobTestsSecond", Category = "OrderJobTestsB" });
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfIndustry industry = new DepartmentOfIndustry(empire);
		empire.AddAgency(industry);
		Context context = new Context(new GameEntityGUID(801UL), empire);
		Services.GetService<IGameEntityRepositoryService>().Register(context);
		industry.AddQueueTo(context);
		OrderQueueConstruction first = new OrderQueueConstruction(0, context.GUID, "OrderJobTestsFirst", context.GUID);
		OrderQueueConstruction second = new OrderQueueConstruction(0, context.GUID, "OrderJobTestsSecond", context.GUID);

		OrderJobTests.Post(empire, first);
		OrderJobTests.Post(empire, second);
		OrderJobTests.Post(empire, new OrderMoveConstruction(0, context.GUID, second.ConstructionGameEntityGUID, 0));

		ConstructionQueue queue = industry.GetConstructionQueue(context.GUID);
		Assert.Equal(second.ConstructionGameEntityGUID, queue.Peek().GUID);
		Assert.False(empire.PreprocessOrder(new OrderQueueConstruction(0, context.GUID, "OrderJobTestsUnknown", context.GUID)));
		OrderJobTests.Post(empire, new OrderCancelConstruction(0, context.GUID, second.ConstructionGameEntityGUID));
		Assert.Equal(1, queue.Count);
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
		Assert.False(empire.PreprocessOrder(new OrderAssignHero(0, hero, fleet)));
		OrderJobTests.Post(empire, new OrderHealHero(0, hero.GUID));
		Assert.True(empire.PreprocessOrder(new OrderAssignHero(0, hero, fleet)));
	}

	[Fact]
	public void ALawIsActivatedOnceForItsDurationAndCancellingItRemovesIt()
	{
		OrderJobTests.NewServices();
		Databases.GetOrCreateDatabase<LawDefinition>().Touch(new LawDefinition { Name = "OrderJobTestsLaw", Duration = 5 });
		Empire empire = OrderJobTests.NewEmpire();
		DepartmentOfDomesticAffairs domesticAffairs = new DepartmentOfDomesticAffairs(empire);
		empire.AddAgency(domesticAffairs);
		OrderActivateLaw activate = new OrderActivateLaw(0, "OrderJobTestsLaw");

		OrderJobTests.Post(empire, activate);

		Assert.Equal(5, Assert.Single(domesticAffairs.Senate.ActiveLaws).RemainingTurns);
		Assert.False(empire.PreprocessOrder(new OrderActivateLaw(0, "OrderJobTestsLaw")));
		OrderJobTests.Post(empire, new OrderCancelLaw(0, activate.LawGUID, true, false));
		Assert.Empty(domesticAffairs.Senate.ActiveLaws);
	}

	private static List<GameEvent> NewServices()
	{
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		EventService eventService = new EventService();
		Services.AddService<IEventService>(eventService);
		List<GameEvent> raised = new List<GameEvent>();
		eventService.EventRaised += (sender, e) => raised.Add(e.RaisedEvent);
		return raised;
	}

	private static Empire NewEmpire()
	{
		Empire empire = new Empire(new GameEntityGUID(800UL), "OrderJobTestsEmpire", null, 0);
		empire.Index = 0;
		return empire;
	}

	// The server accepts the order, then the client applies it.
	private static void Post(Empire empire, Order order)
	{
		Assert.True(empire.PreprocessOrder(order));
		IEnumerator steps = empire.ProcessOrder(order);
		while (steps.MoveNext())
		{
		}
	}

	private class Context : IGameEntity, IConstructibleContext
	{
		public Context(GameEntityGUID guid, Empire empire)
		{
			this.GUID = guid;
			this.Empire = empire;
		}

		public GameEntityGUID GUID { get; private set; }

		public Empire Empire { get; private set; }

		public StaticString[] ConstructibleCategories
		{
			get
			{
				return new StaticString[0];
			}
		}

		public SimulationObject SimulationObject
		{
			get
			{
				return this.Empire.SimulationObject;
			}
		}

		public SimulationObject StockLocationSimulationObject
		{
			get
			{
				return this.Empire.SimulationObject;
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
