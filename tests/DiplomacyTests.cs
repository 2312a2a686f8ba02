/*
 * Unit tests of the diplomacy pieces, each built by hand without a running game: war lookup and
 * turn-end aging, alliances, contracts, the negotiation window's term list, pressure, war relation
 * changes and a minor-empire action check. Orders take two paths. Client-side processors come from
 * OrderProcessorInfo.Collect on a bare client, and Steps.Run drives their steps to the end.
 * Server-side preprocessors are called by name through reflection, and their bool says whether the
 * order passes. RecordingGameInterface captures the orders the server posts in turn. Tests share
 * the static Services and Databases registries, adding services and touching database entries as
 * they go.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one at a time, which matters here because every test
/// writes to the shared static registries.
/// </summary>
[Collection("Databases")]
public class DiplomacyTests
{
	[Fact]
	public void TheWarManagerFindsTheWarBetweenTwoEmpiresAndAgesItsWarsAtTurnEnd()
	{
		// The war tags are touched into the descriptor database because the checks further down
		// ask each empire's simulation object for these exact names.
		Database<SimulationDescriptor> descriptors = Databases.GetOrCreateDatabase<SimulationDescriptor>();
		descriptors.Touch(new SimulationDescriptor("IsWarAttacker", "War"));
		descriptors.Touch(new SimulationDescriptor("IsWarDefender", "War"));
		Empire attacker = DiplomacyTests.NewEmpire(0);
		Empire defender = DiplomacyTests.NewEmpire(1);
		Empire bystander = DiplomacyTests.NewEmpire(2);
		WarInstance war = new WarInstance(new GameEntityGUID(42UL));
		war.AttackerGroup = new WarGroup(war, WarGroup.Role.Attacker);
		war.DefenderGroup = new WarGroup(war, WarGroup.Role.Defender);
		// The attacker alone gets 25 war points, so after one turn end its exhaust is expected to
		// read WarExhaustTrendCap rather than the raw 25, while the defender, with no points,
		// stays at 0.
		war.AttackerGroup.AddEmpire(attacker).TransferWarPoints(25f, "Battle");
		// The attacker group is told of its opponent through the record returned when the defender
		// joins; the tag checks below show both sides then carry their role.
		war.AttackerGroup.OnOpponentEmpireAdded(war.DefenderGroup.AddEmpire(defender));
		// DiplomaticWarManager is a Unity component, so it is made with AddComponent on a fresh
		// GameObject rather than with new.
		DiplomaticWarManager manager = new GameObject("DiplomacyTests").AddComponent<DiplomaticWarManager>();
		manager.Register(war);

		WarInstance found;
		// Asking with the empires swapped still finds the war, so the lookup does not depend on
		// which side is named first; an empire outside the war gets false.
		Assert.True(manager.TryGetWarInstanceOpposingEmpires(defender, attacker, out found));
		Assert.Same(war, found);
		Assert.False(manager.TryGetWarInstanceOpposingEmpires(attacker, bystander, out found));
		// The index passed is the other empire's, so this reads the defender's relation object
		// toward empire 0 and the next line reads the attacker's toward empire 1.
		Assert.True(defender.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(0).SimulationObject.HasTag("IsWarDefender"));
		Assert.True(attacker.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(1).SimulationObject.HasTag("IsWarAttacker"));

		((IDiplomaticWarRepositoryControl)manager).OnClientEndTurn();

		// One OnClientEndTurn call moves the duration from 0 to 1.
		Assert.Equal(1, war.Duration);
		Assert.Equal(WarInstance.WarExhaustTrendCap, war.AttackerGroup.WarExhaust);
		Assert.Equal(0f, war.DefenderGroup.WarExhaust);
	}

	[Fact]
	public void AnAllianceOrderJoinsTheEmpiresAndLeavingItEndsTheAlliance()
	{
		// The alliance element's name must match the AllianceGuiElementName that the create order
		// carries.
		Databases.GetOrCreateDatabase<AllianceGuiElement>().Touch(new AllianceGuiElement { Name = "DiplomacyTestsAlliance", Title = "Pact" });
		AllianceRepository alliances = new GameObject("DiplomacyTestsAlliances").AddComponent<AllianceRepository>();
		// BindServices yields steps, and Steps.Run runs them all before any alliance order is
		// processed.
		Steps.Run(alliances.BindServices(Services.ServiceContainer));
		Services.AddService<Cyrotor.Unity.Event.IEventService>(new Cyrotor.Unity.Event.EventService());
		Game game = new Game();
		Empire[] empires = new Empire[] { DiplomacyTests.NewEmpire(0), DiplomacyTests.NewEmpire(1), DiplomacyTests.NewEmpire(2) };
		foreach (Empire empire in empires)
		{
			game.AddEmpire(empire);
		}
		// Processors are keyed by order type, so each order is sent to its own processor through
		// the dictionary.
		Dictionary<System.Type, OrderProcessorInfo> processors = OrderProcessorInfo.Collect(DiplomacyTests.NewClient(game));
		// Only empires 0 and 1 are listed, which leaves empire 2 outside the alliance as a
		// control.
		OrderCreateAlliance create = new OrderCreateAlliance(0) { GUID = new GameEntityGUID(500UL), AllianceGuiElementName = "DiplomacyTestsAlliance", EmpireIndices = new int[] { 0, 1 } };

		Steps.Run(processors[typeof(OrderCreateAlliance)].Process(create));

		// Both members resolve to the same alliance object with a count of 2, and the third empire
		// resolves to null.
		Alliance alliance = alliances.FindAllianceOf(empires[1]);
		Assert.Same(alliance, alliances.FindAllianceOf(empires[0]));
		Assert.Equal(2, alliance.EmpireCount);
		Assert.Null(alliances.FindAllianceOf(empires[2]));
		// Once member 1 leaves a two-member alliance, the alliance count drops to 0, so the
		// alliance ends rather than keeping a single member.
		Steps.Run(processors[typeof(OrderLeaveAlliance)].Process(new OrderLeaveAlliance(true, 1)));
		Assert.Equal(0, alliances.AllianceCount);
	}

	[Fact]
	public void TwoEmpiresHaveOneContractUnderWayUntilItIsRefused()
	{
		Game game = DiplomacyTests.NewGame();
		Empire proposer = game.Empires[0];
		Empire receiver = game.Empires[1];
		// Both repositories are registered through Services, where the preprocessor and the
		// processor can reach them without a direct reference.
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		DiplomaticContractRepository contracts = new GameObject("DiplomacyTestsContracts").AddComponent<DiplomaticContractRepository>();
		Services.AddService<IDiplomaticContractRepositoryService>(contracts);
		GameServer server = DiplomacyTests.NewServer(game);
		Dictionary<System.Type, OrderProcessorInfo> processors = OrderProcessorInfo.Collect(DiplomacyTests.NewClient(game));
		// The two orders are identical; the second one only checks whether the preprocessor
		// accepts a new contract while another is active.
		OrderCreateDiplomaticContract first = new OrderCreateDiplomaticContract(0) { EmpireWhichInitiatedIndex = 0, EmpireWhichReceivesIndex = 1, Options = new DiplomaticOption[] { new DiplomaticOption() } };
		OrderCreateDiplomaticContract second = new OrderCreateDiplomaticContract(0) { EmpireWhichInitiatedIndex = 0, EmpireWhichReceivesIndex = 1, Options = new DiplomaticOption[] { new DiplomaticOption() } };

		// The order passes the server preprocessor first and is then applied by the client
		// processor, which is what leaves an active contract behind.
		Assert.True(DiplomacyTests.Preprocess(server, "CreateDiplomaticContractPreprocessor", first));
		Steps.Run(processors[typeof(OrderCreateDiplomaticContract)].Process(first));

		DiplomaticContract contract;
		Assert.True(contracts.TryGetActiveDiplomaticContract(proposer, receiver, out contract));
		// While the first contract is still active between the same two empires, the preprocessor
		// refuses the second order.
		Assert.False(DiplomacyTests.Preprocess(server, "CreateDiplomaticContractPreprocessor", second));
		((IDiplomaticContractRepositoryControl)contracts).SetDiplomaticContractState(contract, DiplomaticContractState.Refused, 0);
		// Once the contract is marked Refused it no longer counts as under way, so the same second
		// order now passes.
		Assert.True(DiplomacyTests.Preprocess(server, "CreateDiplomaticContractPreprocessor", second));
	}

	[Fact]
	public void SigningAContractPostsTheOrdersOfItsTermsThroughTheServer()
	{
		Game game = DiplomacyTests.NewGame();
		Empire proposer = game.Empires[0];
		Empire receiver = game.Empires[1];
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		DiplomaticContractRepository contracts = new GameObject("DiplomacyTestsSignedContracts").AddComponent<DiplomaticContractRepository>();
		Services.AddService<IDiplomaticContractRepositoryService>(contracts);
		// The recorder is bound before the server is made, so every order the server posts while
		// signing is captured in sequence.
		RecordingGameInterface serverOrders = RecordingGameInterface.BindServerPlayerController();
		GameServer server = DiplomacyTests.NewServer(game);
		Dictionary<System.Type, OrderProcessorInfo> processors = OrderProcessorInfo.Collect(DiplomacyTests.NewClient(game));
		OrderCreateDiplomaticContract create = new OrderCreateDiplomaticContract(0) { EmpireWhichInitiatedIndex = 0, EmpireWhichReceivesIndex = 1, Options = new DiplomaticOption[] { new DiplomaticOption() } };
		Assert.True(DiplomacyTests.Preprocess(server, "CreateDiplomaticContractPreprocessor", create));
		Steps.Run(processors[typeof(OrderCreateDiplomaticContract)].Process(create));
		DiplomaticContract contract;
		// ContractGUID was never set when the create order was built; it is read back here after
		// preprocessing and processing have run.
		contracts.TryGetValue(create.ContractGUID, out contract);
		OrderChangeDiplomaticContractTermsCollection terms = new OrderChangeDiplomaticContractTermsCollection(0) { ContractGUID = contract.GUID };
		// Two terms are added: a provider-only demand of 50 money from empire 0 to empire 1, and a
		// symmetrical alliance.
		terms.DiplomaticTermChanges = new List<DiplomaticTermChange>
		{
			new DiplomaticTermChange(System.ComponentModel.CollectionChangeAction.Add, 0, new DiplomaticTermResourceExchangeDemand(proposer, receiver, DiplomaticTerm.ApplicationMethod.ProviderOnly, "EmpireMoney", 50f)),
			new DiplomaticTermChange(System.ComponentModel.CollectionChangeAction.Add, 0, new DiplomaticTermAlliance(proposer, receiver, DiplomaticTerm.ApplicationMethod.Symmetrical))
		};
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticContractTermsCollectionPreprocessor", terms));
		Steps.Run(processors[typeof(OrderChangeDiplomaticContractTermsCollection)].Process(terms));
		OrderChangeDiplomaticContractState sign = new OrderChangeDiplomaticContractState(1) { ContractGUID = contract.GUID, DiplomaticContractNewState = DiplomaticContractState.Signed, OptionIndex = 0 };

		// Signing goes through the preprocessor only and no client processor runs, so the recorded
		// orders are everything the server produced for the two terms.
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticContractStatePreprocessor", sign));

		// The 50 demand becomes two transfers, empire 0 at -50 and empire 1 at +50, and the
		// alliance term becomes a relation change followed by an alliance creation for empires 0
		// and 1.
		Assert.Equal(4, serverOrders.Orders.Count);
		OrderTransferResource given = (OrderTransferResource)serverOrders.Orders[0];
		OrderTransferResource received = (OrderTransferResource)serverOrders.Orders[1];
		Assert.Equal(new object[] { 0, -50f, 1, 50f }, new object[] { given.EmpireIndex, given.Amount, received.EmpireIndex, received.Amount });
		Assert.Equal(DiplomaticRelationState.Names.Major.Alliance, ((OrderChangeDiplomaticRelationState)serverOrders.Orders[2]).NewDiplomaticRelationStateName);
		Assert.Equal(new int[] { 0, 1 }, ((OrderCreateAlliance)serverOrders.Orders[3]).EmpireIndices);
	}

	[Fact]
	public void TheNegotiationWindowOffersTheTableTermsAndAResourceBothAsAGiftAndAsADemand()
	{
		Databases.GetOrCreateDatabase<Cyrotor.Unity.Gui.GuiElement>();
		Database<ForeignAffairsConstructibleElement> terms = Databases.GetOrCreateDatabase<ForeignAffairsConstructibleElement>();
		// The inline table holds two definitions, and each XML element is read as the type passed
		// for it.
		terms.LoadXml(new System.IO.StringReader("<Datatable><DiplomaticTermDefinition Name=\"DeclareWar\" /><DiplomaticTermResourceExchangeDefinition Name=\"DiplomacyTestsMoney\" ResourceName=\"EmpireMoney\" Amount=\"30\" /></Datatable>"), typeof(DiplomaticTermDefinition), typeof(DiplomaticTermResourceExchangeDefinition));

		List<GuiDiplomaticTerm> available = NegotiationModalWindow.CreateAvailableTerms(DiplomacyTests.NewEmpire(0), DiplomacyTests.NewEmpire(1));

		GuiDiplomaticTerm war = available.Find(match => match.Name == "DeclareWar");
		Assert.Equal(DiplomaticContract.PropositionMethod.Declaration, war.Term.PropositionMethod);
		List<GuiDiplomaticTerm> money = available.FindAll(match => match.Name == "DiplomacyTestsMoney");
		// A single money definition yields two entries, the ProviderOnly one first and then the
		// ReceiverOnly one; the second is a demand carrying Amount 30 from the XML.
		Assert.Equal(new DiplomaticTerm.ApplicationMethod[] { DiplomaticTerm.ApplicationMethod.ProviderOnly, DiplomaticTerm.ApplicationMethod.ReceiverOnly }, money.ConvertAll(match => match.ApplicationMethod).ToArray());
		Assert.Equal(30f, ((DiplomaticTermResourceExchangeDemand)money[1].Term).Amount);
	}

	[Fact]
	public void AlliesAreOfferedNoWarAndTheServerRefusesOneUntilTheyLeaveTheirAlliance()
	{
		Databases.GetOrCreateDatabase<Cyrotor.Unity.Gui.GuiElement>();
		Database<ForeignAffairsConstructibleElement> definitions = Databases.GetOrCreateDatabase<ForeignAffairsConstructibleElement>();
		// The full term table is read from Data/DiplomaticTerms.xml next to the test binaries, so
		// names such as MoneyExchange come from that file.
		definitions.LoadXmlFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "DiplomaticTerms.xml"), typeof(DiplomaticTermDefinition), typeof(DiplomaticTermResourceExchangeDefinition));
		Game game = DiplomacyTests.NewGame();
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		DiplomaticContractRepository contracts = new GameObject("DiplomacyTestsAlliedContracts").AddComponent<DiplomaticContractRepository>();
		Services.AddService<IDiplomaticContractRepositoryService>(contracts);
		GameServer server = DiplomacyTests.NewServer(game);
		Dictionary<System.Type, OrderProcessorInfo> processors = OrderProcessorInfo.Collect(DiplomacyTests.NewClient(game));
		OrderCreateDiplomaticContract create = new OrderCreateDiplomaticContract(0) { EmpireWhichInitiatedIndex = 0, EmpireWhichReceivesIndex = 1, Options = new DiplomaticOption[] { new DiplomaticOption() } };
		Assert.True(DiplomacyTests.Preprocess(server, "CreateDiplomaticContractPreprocessor", create));
		Steps.Run(processors[typeof(OrderCreateDiplomaticContract)].Process(create));
		// The empires are made allies only after the contract exists, so the contract is in place
		// when the alliance check below runs.
		game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(game.Empires[1], DiplomaticRelationState.Names.Major.Alliance, false);

		List<GuiDiplomaticTerm> offered = NegotiationModalWindow.CreateAvailableTerms(game.Empires[0], game.Empires[1]);
		// The war term takes its definition from the loaded table, which matches what the window
		// itself would offer.
		DiplomaticTermDeclareWar war = new DiplomaticTermDeclareWar(game.Empires[0], game.Empires[1], DiplomaticTerm.ApplicationMethod.Symmetrical) { Definition = (DiplomaticTermDefinition)definitions.GetValue("DeclareWar") };
		OrderChangeDiplomaticContractTermsCollection declare = new OrderChangeDiplomaticContractTermsCollection(0) { ContractGUID = create.ContractGUID, DiplomaticTermChanges = new List<DiplomaticTermChange> { new DiplomaticTermChange(System.ComponentModel.CollectionChangeAction.Add, 0, war) } };

		Assert.Contains(offered, term => term.Name == "MoneyExchange");
		// An entry is treated as available only when its FailureInfos is empty, the same filter
		// the game test applies, so DeclareWar and AskAlliance may still appear as long as they
		// carry a failure text.
		Assert.DoesNotContain(offered, term => (term.Name == "DeclareWar" || term.Name == "AskAlliance") && string.IsNullOrEmpty(term.FailureInfos));
		// The preprocessor refuses the declaration while the empires are allied, and the same
		// order passes once the relation is moved to ColdWar.
		Assert.False(DiplomacyTests.Preprocess(server, "ChangeDiplomaticContractTermsCollectionPreprocessor", declare));
		game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(game.Empires[1], DiplomaticRelationState.Names.Major.ColdWar, false);
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticContractTermsCollectionPreprocessor", declare));
	}

	[Fact]
	public void PressureAddedBetweenTwoEmpiresIsReadByBothOfThem()
	{
		Databases.GetOrCreateDatabase<SimulationDescriptor>();
		Game game = DiplomacyTests.NewGame();
		Empire first = game.Empires[0];
		Empire second = game.Empires[1];
		Dictionary<System.Type, OrderProcessorInfo> processors = OrderProcessorInfo.Collect(DiplomacyTests.NewClient(game));

		// Empire 0 adds 15 pressure toward empire 1; the asserts then read +15 from empire 0's
		// side and -15 from empire 1's side.
		Steps.Run(processors[typeof(OrderAddDiplomaticPressure)].Process(new OrderAddDiplomaticPressure(0, 1, 15f)));

		Assert.Equal(15f, first.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticPressureValueTowardEmpire(second));
		Assert.Equal(-15f, second.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticPressureValueTowardEmpire(first));
	}

	[Fact]
	public void WarBetweenTwoEmpiresStartsAWarInstanceAndPeaceEndsIt()
	{
		Database<SimulationDescriptor> descriptors = Databases.GetOrCreateDatabase<SimulationDescriptor>();
		descriptors.Touch(new SimulationDescriptor("IsWarAttacker", "War"));
		descriptors.Touch(new SimulationDescriptor("IsWarDefender", "War"));
		Game game = DiplomacyTests.NewGame();
		WarInstance war = new WarInstance(new GameEntityGUID(43UL));
		war.AttackerGroup = new WarGroup(war, WarGroup.Role.Attacker);
		war.DefenderGroup = new WarGroup(war, WarGroup.Role.Defender);
		DiplomaticWarManager wars = new GameObject("DiplomacyTestsWars").AddComponent<DiplomaticWarManager>();
		Services.AddService<IDiplomaticWarRepositoryService>(wars);
		RecordingGameInterface serverOrders = RecordingGameInterface.BindServerPlayerController();
		GameServer server = DiplomacyTests.NewServer(game);

		// No war is registered yet, so this War order passes and the server posts the
		// OrderCreateWarInstance recorded first, with empire 0 attacking and empire 1 defending.
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticRelationStatePreprocessor", new OrderChangeDiplomaticRelationState(0, 1, DiplomaticRelationState.Names.Major.War, true)));
		// The war is built and registered by hand here, since the recorded create order is never
		// processed.
		war.AttackerGroup.OnOpponentEmpireAdded(war.DefenderGroup.AddEmpire(game.Empires[1]));
		war.AttackerGroup.AddEmpire(game.Empires[0]);
		wars.Register(war);
		// With the war already registered, a repeated War order still passes, but the total of two
		// recorded orders shows it posts nothing new.
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticRelationStatePreprocessor", new OrderChangeDiplomaticRelationState(0, 1, DiplomaticRelationState.Names.Major.War, true)));
		// Peace proposed from empire 1 to empire 0 posts OrderDestroyWarInstance carrying the
		// registered war's GUID.
		Assert.True(DiplomacyTests.Preprocess(server, "ChangeDiplomaticRelationStatePreprocessor", new OrderChangeDiplomaticRelationState(1, 0, DiplomaticRelationState.Names.Major.Peace, true)));

		Assert.Equal(2, serverOrders.Orders.Count);
		OrderCreateWarInstance create = (OrderCreateWarInstance)serverOrders.Orders[0];
		Assert.Equal(new int[] { 0, 1 }, new int[] { create.AttackerEmpireDescriptors[0].EmpireIndex, create.DefenderEmpireDescriptors[0].EmpireIndex });
		Assert.Equal(war.GUID, ((OrderDestroyWarInstance)serverOrders.Orders[1]).WarInstanceGUID);
	}

	[Fact]
	public void AMinorDiplomaticActionWhoseContextNamesNoMinorEmpireIsRefused()
	{
		Empire initiator = DiplomacyTests.NewEmpire(0);
		EmpireDiplomaticActionDefinition action = new EmpireDiplomaticActionDefinition();
		// The context an order's reader makes before it names a minor empire.
		EntityActionContext_EmpireWithRelation context = new EntityActionContext_EmpireWithRelation();

		// With no minor empire named in the context, CanBeExecuted returns false instead of
		// failing.
		Assert.False(action.CanBeExecuted(initiator, context));
	}

	// A game of two empires.
	private static Game NewGame()
	{
		Game game = new Game();
		// The empires sit at indices 0 and 1, which are the indices the orders in these tests
		// refer to.
		game.AddEmpire(DiplomacyTests.NewEmpire(0));
		game.AddEmpire(DiplomacyTests.NewEmpire(1));
		return game;
	}

	private static GameClient NewClient(Game game)
	{
		// GetUninitializedObject skips every constructor and field initializer, so Game is the
		// only member set and everything else the client holds keeps its default value.
		GameClient client = (GameClient)RuntimeHelpers.GetUninitializedObject(typeof(GameClient));
		client.Game = game;
		return client;
	}

	private static GameServer NewServer(Game game)
	{
		GameServer server = (GameServer)RuntimeHelpers.GetUninitializedObject(typeof(GameServer));
		server.Game = game;
		return server;
	}

	private static bool Preprocess(GameServer server, string preprocessor, Cyrotor.Unity.Game.Orders.Order order)
	{
		// GetMethod looks up the preprocessor by name among public and non-public instance
		// methods, and a name it cannot find yields null, so Invoke then throws; an exception
		// inside the preprocessor comes back wrapped by reflection.
		return (bool)typeof(GameServer).GetMethod(preprocessor, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(server, new object[] { order });
	}

	private static Empire NewEmpire(int index)
	{
		Empire empire = new Empire(new GameEntityGUID((ulong)(100 + index)), "DiplomacyTestsEmpire" + index, null, index);
		empire.Index = index;
		// Foreign affairs is the only agency added, so GetAgency<DepartmentOfForeignAffairs> works
		// on these empires while no other department is present.
		empire.AddAgency(new DepartmentOfForeignAffairs(empire));
		return empire;
	}
}
