/*
 * Tests of space and ground battles. Most are played as the player would, through the GUI, while
 * EconomyJobTests.Play runs a game for some turns and calls back each turn with the turn number
 * and the player's empire. A typical run creates fleets at the enemy's node, declares war from the
 * diplomacy screen, and adds a BattleSetupScreenUser to answer the setup screen. The attack or
 * ground battle button is then pressed on the fleets screen, with ChooseAsThePlayer hooked on the
 * event service for ground battles. Other tests build reports, repositories, states and empires
 * directly, writing properties by reflection, and check one step without a game. The Databases
 * collection keeps the tests that share the global databases and services from running in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

[Collection("Databases")]
public class BattleTests
{
	[Fact]
	public void AGroundBattleIsJudgedByTheShiftInEachSidesShareOfManPower()
	{
		GroundBattleBattleReport report = new GroundBattleBattleReport();
		// Attacker and defender start with 60 and 40 men and keep 30 and 10. The attacker's part
		// of the men left grows from 60 of 100 to 30 of 40, and the test expects a minor victory
		// for it and a minor defeat for the defender.
		report.OpponentInitManPowers = new float[] { 60f, 40f };
		report.OpponentTotalManPowers = new float[] { 100f, 100f };
		report.OpponentFinalManPowers = new float[] { 30f, 10f };
		Assert.Equal(GroundBattleResult.MinorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		Assert.Equal(GroundBattleResult.MinorDefeat, report.GetOpponentResult(GroundBattleOpponent.Defender));
		// Keeping 59 against 1, the attacker holds 59 of the 60 men left, which is expected as a
		// major victory.
		report.OpponentFinalManPowers = new float[] { 59f, 1f };
		Assert.Equal(GroundBattleResult.MajorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		// A defender with no manpower at all, total and final 0, makes the results decisive even
		// though the attacker keeps only 5.
		report.OpponentTotalManPowers = new float[] { 100f, 0f };
		report.OpponentFinalManPowers = new float[] { 5f, 0f };
		Assert.Equal(GroundBattleResult.DecisiveVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		Assert.Equal(GroundBattleResult.DecisiveDefeat, report.GetOpponentResult(GroundBattleOpponent.Defender));
	}

	[Fact]
	public void TheServerDropsItsFinishedGroundBattlesWhenTheTurnIsLocked()
	{
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		Services.AddService<Cyrotor.Unity.Event.IEventService>(new Cyrotor.Unity.Event.EventService());
		// The repository's services are bound through Steps.Run before any battle is registered.
		ServerGroundBattleRepository repository = new GameObject("BattleTestsGroundBattles").AddComponent<ServerGroundBattleRepository>();
		Steps.Run(repository.BindServices(Services.ServiceContainer));
		// The battles are rebuilt as from a save: the first in the finished state, the second
		// waiting for the next turn.
		ServerGroundBattle finished = BattleTests.NewBattle(77UL, 78UL, typeof(ServerGroundBattleState_Finished));
		ServerGroundBattle waiting = BattleTests.NewBattle(90UL, 91UL, typeof(ServerGroundBattleState_WaitForNextTurn));
		repository.Register(finished);
		repository.Register(waiting);
		// Battles are looked up by the defender system's GUID, 78 here, not by their own GUID 77.
		Assert.Same(finished, repository.GetServerGroundBattleBySystemGUID(new GameEntityGUID(78UL)));
		// The turn's main phase runs the battles: this one reaches its end.
		finished.Update();

		// GetUninitializedObject gives a server whose constructor never ran. The test expects End
		// to clear the finished battle through the repository alone.
		new GameServerState_Turn_FinishedAndLocked((GameServer)RuntimeHelpers.GetUninitializedObject(typeof(GameServer))).End(false);

		Assert.Same(waiting, Assert.Single(repository));
	}

	[Fact]
	public void AFleetMayAttackAnotherEmpiresFleetOnlyWhileTheirRelationIsAtWar()
	{
		// Each XML file is loaded only into an empty database, so tests sharing the databases load
		// it once.
		BattleTests.Load<DiplomaticAbilityDefinition>("DiplomaticAbilities.xml");
		BattleTests.Load<DiplomaticRelationState>("DiplomaticRelationStates.xml");
		// Bare empires with only the foreign affairs department; CanAttack is checked without a
		// game.
		Empire attacker = BattleTests.NewEmpire(0);
		Empire defender = BattleTests.NewEmpire(1);
		Fleet attackingFleet = new Fleet(new GameEntityGUID(201UL)) { Empire = attacker };
		Fleet defendingFleet = new Fleet(new GameEntityGUID(202UL)) { Empire = defender };
		DepartmentOfForeignAffairs foreignAffairs = attacker.GetAgency<DepartmentOfForeignAffairs>();
		List<FailureInfo> failures = new List<FailureInfo>();

		foreignAffairs.SetDiplomaticRelationState(defender, DiplomaticRelationState.Names.Major.War, false);
		Assert.True(foreignAffairs.CanAttack(attackingFleet, defendingFleet, failures));

		foreignAffairs.SetDiplomaticRelationState(defender, DiplomaticRelationState.Names.Major.Peace, false);
		// The failures list is shared by both calls, so the single entry after the second call
		// also shows that the call at war added none.
		Assert.False(foreignAffairs.CanAttack(attackingFleet, defendingFleet, failures));
		Assert.Equal("CannotAttackNotAtWar", Assert.Single(failures).ToString());
	}

	[Fact]
	public void AValidatedEncounterReportAppliesTheBattleToTheFleetsThenFinalizesTheEncounter()
	{
		// The test reads back, through serverOrders, the orders posted while the encounter
		// updates.
		RecordingGameInterface serverOrders = RecordingGameInterface.BindServerPlayerController();
		ServerEncounter serverEncounter = new ServerEncounter(new GameEntityGUID(401UL));
		serverEncounter.PostStateChange(typeof(ServerEncounterState_ReportValidated));

		serverEncounter.Update();

		// One update leaves the encounter in the validated state and posts two orders in this
		// order: the report applied to the fleets, then the encounter finalized.
		Assert.IsType<ServerEncounterState_ReportValidated>(serverEncounter.CurrentState);
		Assert.Equal(new Type[] { typeof(OrderReportValidatedEncounter), typeof(OrderFinalizeEncounter) }, serverOrders.Orders.ConvertAll(order => order.GetType()).ToArray());
	}

	[Fact]
	public void ScoutsAttackingAFleetAtWarDestroyItAndComeOutDamaged()
	{
		Fleet scouts;
		Fleet enemy;
		BattleTests.AttackAnEnemyFleetWithScouts(null, out scouts, out enemy);

		Assert.Empty(enemy.Ships);
		Assert.Equal(3, scouts.Ships.Count);
		// All three scouts survive, and at least one has lost health.
		Assert.Contains(scouts.Ships, ship => ship.GetPropertyValue(SimulationProperties.Ship.Health) < ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth));
	}

	[Fact]
	public void AFleetMadeOfAHeroAloneDestroysAnEnemyFleetWithTheHerosShip()
	{
		Fleet heroFleet = null;
		Fleet attacked = null;
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			if (turn == 1)
			{
				// The target is the other empire's first fleet, taken on turn 1.
				attacked = ((Game)Services.GetService<IGameService>().Game).Empires[1].GetAgency<DepartmentOfDefense>().Fleets[0];
				// The player double-clicks the pilot's card in the window of the recruitment's notification.
				GuiNotification offer = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationHeroRecruitment);
				Gui.GuiNotificationService.ToggleGuiNotification(offer);
				offer.NotificationWindow.RefreshNow();
				// Double-clicking the card of the named pilot recruits it. The setup screen
				// answerer is added now and waits for the battle the attack starts on turn 4.
				Array.Find(((HeroRecruitmentNotificationWindow)offer.NotificationWindow).HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>(), card => card.GuiHero.Name == "HeroPilotAurora").SendMessage("OnDoubleClickCB", null);
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				// The hero's fleet is created at the target's node from the player's first active
				// hero.
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromHero(0, attacked.NodePosition, empire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0]));
			}
			else if (turn == 3)
			{
				// The hero's fleet has met the other empire.
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(((Game)Services.GetService<IGameService>().Game).Empires[1]);
			}
			else if (turn == 4)
			{
				// The hero's fleet is the one with an assigned hero.
				heroFleet = new List<Fleet>(empire.GetAgency<DepartmentOfDefense>().Fleets).Find(fleet => fleet.AssignedHero != null);
				BattleTests.Press<FleetActionButtonAttack>(heroFleet);
			}
		});

		// The fleet has no ordinary ships, so the enemy is destroyed by the hero's ship alone,
		// which must be the assigned hero's own.
		Assert.Equal(0, heroFleet.ShipsCount);
		Assert.Same(heroFleet.AssignedHero.HeroShip, heroFleet.HeroShip);
		Assert.Empty(attacked.Ships);
	}

	[Fact]
	public void ThePlayChosenOnTheBattleSetupScreenIsThePlayItsGroupFightsWith()
	{
		Fleet scouts;
		Fleet enemy;
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts("EncounterPlayDefense", out scouts, out enemy);

		// GroupIndex is the player's group, so 1 - GroupIndex is the other of the two groups.
		BattleSimulationGroup[] groups = user.ServerEncounter.BattleSimulation.Groups;
		Assert.Equal("EncounterPlayDefense", groups[user.GroupIndex].PlayDefinition.Name.ToString());
		// Nobody chose for the AI's group: it fights with its setup's default play.
		Assert.Equal("EncounterPlayAssault", groups[1 - user.GroupIndex].PlayDefinition.Name.ToString());
	}

	[Fact]
	public void APlayChosenInTheAdvancedPlayWindowIsThePlayItsGroupFightsTheBattleWith()
	{
		Fleet scouts;
		Fleet enemy;
		// The same attack, but the play is picked in the advanced play window instead of by
		// stepping with the next-play button.
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts("EncounterPlayDefense", out scouts, out enemy, true);

		Assert.Equal("EncounterPlayDefense", user.ServerEncounter.BattleSimulation.Groups[user.GroupIndex].PlayDefinition.Name.ToString());
		Assert.Empty(enemy.Ships);
	}

	[Fact]
	public void APlayThatCountersTheEnemysGivesItsGroupsShipsItsStatusBonusForThePhaseItsDataNames()
	{
		Fleet scouts;
		Fleet enemy;
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts("EncounterPlayDefense", out scouts, out enemy);

		BattleSimulationGroup[] groups = user.ServerEncounter.BattleSimulation.Groups;
		// The chosen defense is expected to counter the AI group's default assault, so only the
		// player's group gets the counter status.
		Assert.Equal(EncounterPlayStatusTags.Counter, groups[user.GroupIndex].PlayStatus);
		Assert.Equal(EncounterPlayStatusTags.Undefined, groups[1 - user.GroupIndex].PlayStatus);
		// The clients get the first phase's report: the status's modifier comes and goes with the phase, and
		// meanwhile the scouts' lasers hit half again as hard (10 damage a second, 0.1 s a step) as the enemy's.
		Encounter encounter;
		Assert.True(Services.GetService<IEncounterRepositoryService>().TryGetValue(user.ServerEncounter.EncounterGUID, out encounter));
		List<EncounterReportInstruction> report = encounter.PhaseReports[0].Instructions;
		// Among the first phase's instructions, the play status modifiers are expected as one Add
		// then one Remove, both on the player's group. The counter damage descriptor is the single
		// sub-instruction of the Add.
		List<EncounterReportInstruction_PlayStatusModifier> statuses = report.FindAll(i => i is EncounterReportInstruction_PlayStatusModifier).ConvertAll(i => (EncounterReportInstruction_PlayStatusModifier)i);
		Assert.Equal(new[] { EncounterReportInstruction_PlayStatusModifier.ModifierAction.Add, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Remove }, statuses.ConvertAll(i => i.Action).ToArray());
		Assert.All(statuses, i => Assert.Equal(groups[user.GroupIndex].EncounterEntityGUID, i.EntityEncounterGUID));
		Assert.Equal("EncounterPlayStatusCounterDamage", ((EncounterReportInstruction_Descriptor)Assert.Single(statuses[0].SubInstructions)).DescriptorName.ToString());
		// Health changes show as UpdateProperty deltas, negative for damage: 10 a second over a
		// 0.1 s step gives -1, and half again gives -1.5.
		List<float> hits = report.FindAll(i => i is EncounterReportInstruction_UpdateProperty).ConvertAll(i => ((EncounterReportInstruction_UpdateProperty)i).ValueDelta);
		Assert.Contains(hits, hit => Math.Abs(hit + 1.5f) < 1E-4f);
		Assert.Contains(hits, hit => Math.Abs(hit + 1f) < 1E-4f);
		Assert.Empty(enemy.Ships);
	}

	// The player's fleet of three scouts attacks the other empire's first fleet at war; the player
	// answers the battle setup screen, choosing the given play (or keeping the setup's).
	private static BattleSetupScreenUser AttackAnEnemyFleetWithScouts(string play, out Fleet scouts, out Fleet enemy, bool advanced = false)
	{
		Fleet attacking = null;
		Fleet attacked = null;
		BattleSetupScreenUser user = null;
		// Turn 0 creates three scouts at the enemy fleet's node. Turn 1 declares war and adds the
		// answerer, turn 2 presses the attack, and turn 3 is left for the battle and its report.
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 0)
			{
				attacked = other.GetAgency<DepartmentOfDefense>().Fleets[0];
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacked.NodePosition, designs));
			}
			else if (turn == 1)
			{
				// The scouts have met the other empire.
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(other);
				user = BattleTests.AnswerTheBattleSetupScreen(play, advanced);
			}
			else if (turn == 2)
			{
				// The scouts' fleet is expected at index 1, after the player's first fleet.
				attacking = empire.GetAgency<DepartmentOfDefense>().Fleets[1];
				BattleTests.Press<FleetActionButtonAttack>(attacking);
			}
		});
		// The results are copied out only after Play returns, because a C# lambda cannot assign
		// out parameters.
		scouts = attacking;
		enemy = attacked;
		return user;
	}

	// Two fleets of scouts at the other empire's fleet, one attacking: the other is listed under the
	// reinforcements' title of the player's group on the battle setup screen.
	[Fact]
	public void AFleetAtTheAttackersOrbitIsListedAsItsReinforcementOnTheBattleSetupScreen()
	{
		Fleet reinforcement = null;
		BattleSetupScreenUser user = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 0)
			{
				// Two fleets of three scouts go to the same node; with the player's first fleet
				// they are expected at indexes 1 and 2.
				for (int i = 0; i < 2; i++)
				{
					Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
					designs.Add(new StaticString("ShipDesignScout"), 3);
					EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, other.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition, designs));
				}
			}
			else if (turn == 1)
			{
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(other);
				user = BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				reinforcement = empire.GetAgency<DepartmentOfDefense>().Fleets[2];
				// Fleet 1 attacks; fleet 2 stays at the node and is expected as the only
				// reinforcement listed.
				BattleTests.Press<FleetActionButtonAttack>(empire.GetAgency<DepartmentOfDefense>().Fleets[1]);
			}
		});

		Assert.NotNull(user.ServerEncounter);
		Assert.Equal(new[] { reinforcement.GUID }, user.Reinforcements.ToArray());
	}

	[Fact]
	public void AfterASpaceBattleBothEmpiresGetItsReportAndThePlayersReportWindowShowsBothGroups()
	{
		Fleet scouts;
		Fleet enemy;
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts(null, out scouts, out enemy);

		// The answerer records the empire of each EventBattleReport as it is raised: the player's
		// (0), then the other's (1).
		Assert.Equal(new[] { 0, 1 }, user.ReportedEmpires.ToArray());
		Assert.NotNull(user.ReportWindow);
		Assert.Equal(0, user.ReportWindow.LeftBattleGroupReportPanel.EncounterGroup.Leader.Empire.Index);
		// The left panel shows the player's group with its single flotilla; the right panel shows
		// empire 1's group.
		Assert.Single(user.ReportWindow.LeftBattleGroupReportPanel.BattleFlotillasPanel.GuiFlotillas);
		Assert.Equal(1, user.ReportWindow.RightBattleGroupReportPanel.EncounterGroup.Leader.Empire.Index);
	}

	// The other empire's fleet attacks the player's scouts: the player's battle setup and report windows
	// are titled with the attacker, as when the player attacks.
	[Fact]
	public void WhenTheOtherEmpireAttacksThePlayersScoutsTheBattleWindowsAreTitledWithTheAttacker()
	{
		BattleSetupScreenUser user = null;
		Fleet attacking = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 0)
			{
				// This time the other empire's first fleet is the attacker, and the scouts are
				// sent to its node.
				attacking = other.GetAgency<DepartmentOfDefense>().Fleets[0];
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacking.NodePosition, designs));
			}
			else if (turn == 1)
			{
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(other);
				user = BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				// The other empire orders its fleet to attack the scouts, as its AI would.
				EntityActionDefinition attack = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
				// The order is posted for empire 1 with the attack action's available context for
				// its fleet, so the action runs as the AI's own order.
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(1, attack, attacking, attack.GetAvailableContext(attacking, new List<FailureInfo>())));
			}
		});

		// The player's scouts are the defending group; the titles are their windows' localized ones.
		System.Reflection.PropertyInfo title = typeof(NotificationWindow).GetProperty("NotificationTitle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		Assert.Equal(1, user.GroupIndex);
		Assert.Equal("%NotificationBattleSetupTitle", ((AgePrimitiveLabel)title.GetValue(Gui.GuiService.GetWindow<Prophet.BattleSetupNotificationWindow>(false))).Text);
		Assert.Equal("%NotificationBattleReportTitle", ((AgePrimitiveLabel)title.GetValue(user.ReportWindow)).Text);
	}

	[Fact]
	public void AWonSpaceBattlesReportShowsItsVictoryAndTheWinnerCountsTheBattleWon()
	{
		Fleet scouts;
		Fleet enemy;
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts(null, out scouts, out enemy);

		Assert.Empty(enemy.Ships);
		// The title is a localization key; this win, with all three scouts left, is expected as a
		// major victory.
		Assert.Equal("%EndBattleStatusMajorVictoryTitle", user.ReportWindow.BattleTitle.Text);
		Empire[] empires = ((Game)Services.GetService<IGameService>().Game).Empires;
		// The winner counts one battle won and the loser none.
		Assert.Equal(1f, empires[0].GetPropertyValue(SimulationProperties.Empire.EmpireBattleWonStock));
		Assert.Equal(0f, empires[1].GetPropertyValue(SimulationProperties.Empire.EmpireBattleWonStock));
	}

	[Fact]
	public void ScoutsAttackingAnUnarmedFleetAtItsDefendedSystemAreDamagedByTheCitadel()
	{
		ColonizedStarSystem system = null;
		Fleet scouts = null;
		Fleet guard = null;
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			DepartmentOfDefense defense = other.GetAgency<DepartmentOfDefense>();
			if (turn == 1)
			{
				// The other empire settles its home with its mothership and keeps two unarmed ships there.
				Fleet mothership = defense.Fleets[0];
				StarSystemNode node = (StarSystemNode)((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(mothership.NodePosition);
				EntityActionDefinition superColonize = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(1, superColonize, mothership, new EntityActionContext_Planet(node.Planets[0])));
				Dictionary<StaticString, int> colonizer = new Dictionary<StaticString, int>();
				colonizer.Add(new StaticString("ShipDesignColonizer"), 1);
				// Two colonizer fleets go to the home node. On turn 2 one ship becomes the citadel
				// and the other fleet is kept as the guard.
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(1, node.NodePosition, colonizer));
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(1, node.NodePosition, colonizer));
				// The answerer is added on turn 1 and waits for the battle started on turn 4.
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				// One of them is made into the system's citadel, as the juggernaut specialization window does.
				system = other.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Ship juggernaut = defense.Fleets[0].Ships[0];
				guard = defense.Fleets[1];
				EntityActionDefinition specialize = Databases.GetDatabase<EntityActionDefinition>().GetValue("SpecializeJuggernautCitadelBatteryShipAction");
				EntityActionContext context = specialize.BuildEntityActionContext(juggernaut, defense.GetHangar(system.NodePosition));
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(1, specialize.Name, juggernaut, context));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, system.NodePosition, designs));
			}
			else if (turn == 3)
			{
				// The scouts have met the other empire.
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(other);
			}
			else if (turn == 4)
			{
				// The guard has no weapons, so the scouts' lost health asserted below is taken to
				// come from the citadel, which must exist by now.
				Assert.NotNull(system.Citadel);
				scouts = empire.GetAgency<DepartmentOfDefense>().Fleets[1];
				BattleTests.Press<FleetActionButtonAttack>(scouts);
			}
		});

		Assert.Empty(guard.Ships);
		Assert.Equal(3, scouts.Ships.Count);
		Assert.Contains(scouts.Ships, ship => ship.GetPropertyValue(SimulationProperties.Ship.Health) < ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth));
	}

	// The player declares war on a major empire it has met, from its sector of the diplomacy screen.
	internal static void DeclareWar(Empire them)
	{
		// The term must be selected before the proposal, and the window is hidden after it.
		NegotiationModalWindow window = DiplomacyJobTests.ClickTheirSector(them);
		Assert.NotNull(window);
		window.AvailableTermsTable.GetChildren<TermLine>(false).Find(line => line.GuiTerm.Name == "DeclareWar").SendMessage("OnSelectTermCb", null);
		window.SendMessage("OnProposeCb");
		Gui.GuiService.HideWindow(window);
	}

	// The player selects the fleet on the galaxy and presses the action's button on the fleets screen.
	internal static void Press<T>(Fleet fleet) where T : FleetActionControl
	{
		// The button is asserted enabled before the click, so an unavailable action fails here and
		// not at a later assertion.
		FleetActionControl button = FleetsScreenTests.Action<T>(FleetsScreenTests.OpenTheFleetsScreen(fleet));
		Assert.True(button.GetComponent<FleetActionItem>().IsEnabled);
		button.SendMessage("OnClickCb", null);
	}

	/// <summary>
	/// Loads Data/fileName under the test's base directory only while the database is empty, so a
	/// database filled by an earlier test is not loaded twice.
	/// </summary>
	private static void Load<T>(string fileName)
	{
		Database<T> database = Databases.GetOrCreateDatabase<T>();
		if (database.Count == 0)
		{
			database.LoadXmlFile(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", fileName));
		}
	}

	/// <summary>
	/// An empire with GUID 300 plus its index (300, 301), no faction and only the foreign affairs
	/// department; tests use it without a game.
	/// </summary>
	private static Empire NewEmpire(int index)
	{
		Empire empire = new Empire(new GameEntityGUID((ulong)(300 + index)), "BattleTestsEmpire" + index, null, index);
		empire.Index = index;
		empire.AddAgency(new DepartmentOfForeignAffairs(empire));
		return empire;
	}

	[Fact]
	public void TheClientDropsItsFinishedGroundBattlesWhenTheTurnIsLocked()
	{
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		GroundBattleRepository repository = new GameObject("BattleTestsClientGroundBattles").AddComponent<GroundBattleRepository>();
		Steps.Run(repository.BindServices(Services.ServiceContainer));
		// Client battles carry a Finished flag written by reflection, where server battles carry a
		// state type.
		GroundBattle finished = BattleTests.NewClientBattle(81UL, true);
		GroundBattle ongoing = BattleTests.NewClientBattle(82UL, false);
		repository.Register(finished);
		repository.Register(ongoing);

		// As on the server, End runs on a client whose constructor never ran, and only the
		// finished battle is expected to go.
		new GameClientState_Turn_FinishedAndLocked((GameClient)RuntimeHelpers.GetUninitializedObject(typeof(GameClient))).End(false);

		Assert.Same(ongoing, Assert.Single(repository));
	}

	[Fact]
	public void TroopshipsInvadingASystemAtWarCaptureItWhileItsAIDefenderTakesTheDefaultStrategyAndTheSurvivorsReboard()
	{
		ColonizedStarSystem target = null;
		Fleet troopships = null;
		Game game = null;
		// Play returns the game's log, which is searched for orders at the end.
		string log = EconomyJobTests.Play(5, (turn, empire) =>
		{
			game = (Game)Services.GetService<IGameService>().Game;
			Empire other = game.Empires[1];
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.SuperColonize(other);
			}
			else if (turn == 1)
			{
				target = other.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0];
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				// Four of them (80 manpower) outnumber the system's 40 defenders.
				designs.Add(new StaticString("ShipDesignTroopship"), 4);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, target.NodePosition, designs));
				// From now on every event reaches ChooseAsThePlayer, which starts the player's
				// battle and picks the capture; the handler is removed on turn 4.
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
			}
			else if (turn == 2)
			{
				// The troopships have met the other empire.
				BattleTests.DeclareWar(other);
			}
			else if (turn == 3)
			{
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				// The troopships are the newest fleet, last in the list.
				troopships = defense.Fleets[defense.Fleets.Count - 1];
				BattleTests.Press<FleetActionButtonGroundBattle>(troopships);
			}
			else if (turn == 4)
			{
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
			}
		});

		// The capture is matched by node position: the system must be in empire 0's list and no
		// longer in empire 1's.
		ColonizedStarSystem captured = Assert.Single(game.Empires[0].GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems, system => system.NodePosition.Equals(target.NodePosition));
		Assert.Same(game.Empires[0], captured.Empire);
		Assert.DoesNotContain(game.Empires[1].GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems, system => system.NodePosition.Equals(target.NodePosition));
		// The surviving troops are back on board.
		Assert.True(troopships.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) > 0f);
		// Only the super-colonizer was in the captured home system's hangar: the defender's mothership stays in its fleet.
		Assert.Contains(game.Empires[1].GetAgency<DepartmentOfDefense>().Fleets, fleet => Mothership.FleetContainsMothership(fleet) && !Mothership.GetMothershipInFleet(fleet).IsMarkedForWreckage);
		// No mothership was wrecked, since the log holds no wreck order.
		Assert.DoesNotContain("OrderWreckMothership", log);
	}

	[Fact]
	public void AnEvenInvasionOfAMajorsHomeEndsWithinAFewTurns()
	{
		int finishedTurn = -1;
		EconomyJobTests.Play(9, (turn, empire) =>
		{
			Game game = (Game)Services.GetService<IGameService>().Game;
			Empire other = game.Empires[1];
			Cyrotor.Unity.Event.IEventService events = Services.GetService<Cyrotor.Unity.Event.IEventService>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.SuperColonize(other);
			}
			else if (turn == 1)
			{
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				// Two of them (40 manpower) against the home system's 40 defenders.
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignTroopship"), 2);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, other.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition, designs));
			}
			else if (turn == 2)
			{
				// The troopships have met the other empire.
				BattleTests.DeclareWar(other);
			}
			else if (turn == 3)
			{
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				events.EventRaised += BattleTests.ChooseAsThePlayer;
				// Keeps the game turn of the first finished ground battle; later ones do not
				// change it.
				events.EventRaised += (sender, e) =>
				{
					if (e.RaisedEvent is EventGroundBattleFinished && finishedTurn < 0)
					{
						finishedTurn = game.Turn;
					}
				};
				BattleTests.Press<FleetActionButtonGroundBattle>(defense.Fleets[defense.Fleets.Count - 1]);
			}
			else if (turn == 8)
			{
				events.EventRaised -= BattleTests.ChooseAsThePlayer;
			}
		});

		// The battle is pressed on turn 3 and must finish by turn 7. finishedTurn stays -1 if none
		// finished, which also fails the range.
		Assert.InRange(finishedTurn, 3, 7);
	}

	[Fact]
	public void AMajorDeclaresWarOnAMinorFromItsDiplomacyWindowThenCapturesItsHomeSystem()
	{
		MinorEmpire minor;
		NodePosition home;
		float manpowerAfterBattle;
		// Four troopships, 80 manpower at 20 each as above, against the minor's home, over six
		// turns.
		Game game = BattleTests.InvadeAMinorsHomeSystem(4, 6, out minor, out home, out manpowerAfterBattle);

		// After the capture the relation with the minor is expected to be Integrated, no longer
		// War.
		Assert.Equal(DiplomaticRelationState.Names.Minor.Integrated, game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(minor).State.Name);
		Assert.Contains(game.Empires[0].GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems, system => system.NodePosition.Equals(home));
	}

	[Fact]
	public void AnInvasionWithFewerTroopsThanTheSystemsManpowerIsRepelledAndTheDefendersRefill()
	{
		MinorEmpire minor;
		NodePosition home;
		float manpowerAfterBattle;
		// One troopship, 20 manpower, against the system's 40, over nine turns, which leaves time
		// for the defenders to refill.
		Game game = BattleTests.InvadeAMinorsHomeSystem(1, 9, out minor, out home, out manpowerAfterBattle);

		ColonizedStarSystem system = Assert.Single(minor.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems);
		Assert.Equal(home, system.NodePosition);
		Assert.Equal(DiplomaticRelationState.Names.Minor.War, game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(minor).State.Name);
		// The defenders lost some of their 40 men and got them back from the minor's manpower, 10 a turn.
		Assert.InRange(manpowerAfterBattle, 1f, 39f);
		// By the last turn the system holds its full 40 again.
		Assert.Equal(40f, system.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock));
	}

	[Fact]
	public void TheEmpiresManpowerGrowsByItsSystemsIncomeEachTurnAndAnEnrollmentAddsItsGain()
	{
		List<float> manpower = new List<float>();
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			// The stock is read at the start of each callback, before that turn's orders, so the
			// enrollment posted on turn 2 first shows in turn 3's value.
			manpower.Add(empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock));
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				// Turn 3's value is 70 plus 10 growth, plus the enrollment's 20 and 2 × 10, which
				// gives 120.
				EconomyJobTests.PostAsThePlayer(new OrderEnroll(empire.Index));
			}
		});

		// The home system yields 10 a turn; the enrollment gives 20 and twice the 10 growth it takes from the home system.
		Assert.Equal(new[] { 50f, 60f, 70f, 120f }, manpower);
	}

	[Fact]
	public void AfterAGroundBattleItsReportWindowOpenedFromItsNotificationIsTitledWithThePlayersResultAndShowsThePickedStrategysManpowerLimit()
	{
		string title = null;
		string manpower = null;
		List<string> setupManpower = new List<string>();
		MinorEmpire minor;
		NodePosition home;
		float manpowerAfterBattle;
		BattleTests.InvadeAMinorsHomeSystem(4, 6, out minor, out home, out manpowerAfterBattle, (sender, e) =>
		{
			EventGroundBattleSetup setup = e.RaisedEvent as EventGroundBattleSetup;
			if (setup != null && setup.Empire == Gui.PlayerEmpire)
			{
				// The player picks the siege's card, then the assault's, before the battle starts.
				GroundBattleSetupNotificationWindow window = (GroundBattleSetupNotificationWindow)BattleTests.OpenTheNotificationWindow<NotificationGroundBattleSetup>(each => each.GroundBattle == setup.GroundBattle);
				List<GroundBattlePlayCard> cards = window.GroundBattlePlayCardAccordionSlider.CardTable.GetChildren<GroundBattlePlayCard>(true);
				foreach (string play in new[] { "GroundBattleStrategySiege", "GroundBattleStrategyAssault" })
				{
					// After each toggle the window is refreshed and the left contender's manpower
					// label is read, siege first and assault second.
					cards.Find(card => card.PlayName == play).SendMessage("OnToggleCb", null);
					window.RefreshNow();
					setupManpower.Add(window.LeftContenderPanel.ManpowerValueLabel.Text);
				}
			}

			EventGroundBattleReport report = e.RaisedEvent as EventGroundBattleReport;
			if (report != null && report.Empire == Gui.PlayerEmpire)
			{
				// The report's window opens as the setup's closes, or the player clicks its notification; the window is
				// refreshed at the next frame's update.
				GroundBattleReportNotificationWindow window = (GroundBattleReportNotificationWindow)BattleTests.OpenTheNotificationWindow<NotificationGroundBattleReport>(each => true);
				window.RefreshNow();
				title = window.BattleTitle.Text;
				manpower = window.LeftContenderPanel.ManpowerValueLabel.Text;
			}
		});

		Assert.Matches("^%EndBattleStatus(Minor|Major|Decisive)VictoryTitle$", title);
		// The assault raises the attackers' limit of 50 by 10 (the siege keeps it): 60 of their 80 land.
		Assert.Equal(new[] { "50/50 [manPower]", "60/" + Gui.ColorizeText("60[positiveImpactWhite]", Gui.ColorPositiveGreen) + " [manPower]" }, setupManpower);
		// The report's manpower label ends with the assault's limit of 60.
		Assert.EndsWith("/60 [manPower]", manpower);
	}

	[Fact]
	public void TheTroopWindowOpenedFromTheMilitaryScreenSpreadsTheManpowerOverTwoTroopTypesAndBuysAnUpgrade()
	{
		Empire player = null;
		float money = 0f;
		string[] effectLines = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			player = empire;
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.ResearchFromTheTechnologyScreen("TechnologyMilitaryDoctrine");
			}
			else if (turn == 2)
			{
				// The fifth toggle of the control banner opens the military screen, whose ground
				// troops callback opens the troop window.
				ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[4];
				toggle.Toggle.Switch();
				toggle.Screen.gameObject.SendMessage("OnGroundTroopsCb", null);
				GroundTroopManagementModalWindow window = Gui.GuiService.GetWindow<GroundTroopManagementModalWindow>(false);
				// One press of the tank's plus button is expected to give the weights 1 infantry,
				// 1 tank and 0 planes asserted below.
				window.TankRepartiter.gameObject.SendMessage("OnPlusButtonCb", null);
				GroundTroopUpgrade upgrade = Assert.Single(window.InfantryUpgrades.GetComponentsInChildren<GroundTroopUpgrade>());
				effectLines = upgrade.Effects.EffectMapper.EffectLinesTable.GetChildren<AgePrimitiveLabel>(false).Select(line => line.Text).ToArray();
				// The toggle's state is set before its callback runs. The money is read before
				// validation, so any spending shows in the final check.
				upgrade.Toggle.State = true;
				upgrade.gameObject.SendMessage("OnToggledCb", null);
				money = empire.GetPropertyValue(SimulationProperties.Empire.EmpireMoney);
				window.gameObject.SendMessage("OnValidateCb", null);
			}
		});

		DepartmentOfDefense defense = player.GetAgency<DepartmentOfDefense>();
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { defense.GetTroopWeight(GroundBattleTroopType.Infantry), defense.GetTroopWeight(GroundBattleTroopType.Tank), defense.GetTroopWeight(GroundBattleTroopType.Plane) });
		Assert.Equal(new[] { "+2 [defensiveMilitaryPower]" }, effectLines);
		Assert.Equal(7f, defense.GetTroopHealth(GroundBattleTroopType.Infantry));
		// The tank's share costs 20 and the upgrade 50, out of the turn's income.
		Assert.True(player.GetPropertyValue(SimulationProperties.Empire.EmpireMoney) < money);
	}

	[Fact]
	public void ThePlayDeckWindowOpenedFromTheNewSlotsNotificationBindsAHeldPlayToTheFreeSlotAndUnbindsIt()
	{
		List<string> thirdSlot = new List<string>();
		PlayCardDeckModalWindow window = null;
		EconomyJobTests.Play(7, (turn, empire) =>
		{
			// The third slot is recorded as state plus play name, for example
			// "Filled:EncounterPlayRush", and only when it differs from the last entry, so each
			// change appears once.
			EncounterPlayDeckSlot slot = empire.GetAgency<DepartmentOfDefense>().PlayDeck.Slots[2];
			string state = slot.State + ":" + ((slot.Play != null) ? slot.Play.Name.ToString() : string.Empty);
			if (thirdSlot.Count == 0 || thirdSlot[thirdSlot.Count - 1] != state)
			{
				thirdSlot.Add(state);
			}
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.ResearchFromTheTechnologyScreen("TechnologyEngines", "TechnologyMilitaryDoctrine");
			}
			else if (window == null)
			{
				// Until the window is opened, each turn after turn 0 looks for the new-slot
				// notification. When it appears, its deck panel is opened and the single
				// selectable held play is selected.
				GuiNotification notification = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(each => each is NotificationPlayDeckNewSlot);
				if (notification != null)
				{
					Gui.GuiNotificationService.ToggleGuiNotification(notification);
					notification.NotificationWindow.gameObject.SendMessage("OnOpenDeckPanelCb", null);
					window = Gui.GuiService.GetWindow<PlayCardDeckModalWindow>(false);
					window.RefreshNow();
					BattlePlayCard held = Assert.Single(window.PlayCardsTable.GetChildren<BattlePlayCard>(), card => card.Selectable);
					window.gameObject.SendMessage("OnSelectPlayCb", held.gameObject);
				}
			}
			else if (slot.Play != null)
			{
				// Once the slot holds a play, selecting that slot in the refreshed window unbinds
				// it, which gives the final Available.
				window.RefreshNow();
				window.gameObject.SendMessage("OnSelectDeckSlotCb", window.DeckSlotsTable.GetChildren<BattlePlayCard>()[2].gameObject);
			}
		});

		// The research of the engines gives three plays to a deck of two slots; the doctrine's gives a third slot.
		Assert.Equal(new[] { "Locked:", "Available:", "Filled:EncounterPlayRush", "Available:" }, thirdSlot);
	}

	// The player settles its home, sends troopships to a minor's home system, declares war on the
	// minor with the button of its diplomacy window, then invades the system.
	private static Game InvadeAMinorsHomeSystem(int troopshipCount, int turns, out MinorEmpire minor, out NodePosition home, out float manpowerAfterBattle, EventHandler<Cyrotor.Unity.Event.EventRaisedEventArgs> alsoAtTheBattle = null)
	{
		// Locals collect the results inside the callback and are copied to the out parameters
		// after Play returns.
		Game game = null;
		// Stays -1 if, on turn 4, the minor no longer has a home system.
		float manpower = -1f;
		MinorEmpire target = null;
		NodePosition position = default(NodePosition);
		EconomyJobTests.Play(turns, (turn, empire) =>
		{
			game = (Game)Services.GetService<IGameService>().Game;
			Cyrotor.Unity.Event.IEventService events = Services.GetService<Cyrotor.Unity.Event.IEventService>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				// The target is the first minor empire in the game's list.
				target = (MinorEmpire)Array.Find(game.Empires, each => each is MinorEmpire);
				position = target.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition;
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignTroopship"), troopshipCount);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, position, designs));
			}
			else if (turn == 2)
			{
				// The troopships have met the minor: its window offers war.
				StarSystemLabel label = Array.Find(Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>(), candidate => candidate.GameNode == game.Galaxy.GetGameNode(position));
				// The label's diplomacy button handler is invoked by name, which opens the minor's
				// diplomacy window.
				HackingJobTests.Call(label, "OnClickDiplomacyButton", (object)null);
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(false);
				window.RefreshNow();
				EmpireActionButtonMinorDiplomacy war = window.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>().Find(button => button.name == "DeclareWarMinorEmpireAction");
				// The war button must be enabled, which requires the troopships to have met the
				// minor by now.
				Assert.True(war.Button.Enable);
				war.gameObject.SendMessage("OnClickCb", null);
			}
			else if (turn == 3)
			{
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				// The extra handler is added ahead of ChooseAsThePlayer, so its card picks on the
				// setup event come before the battle is started.
				events.EventRaised += alsoAtTheBattle;
				events.EventRaised += BattleTests.ChooseAsThePlayer;
				BattleTests.Press<FleetActionButtonGroundBattle>(defense.Fleets[defense.Fleets.Count - 1]);
			}
			else if (turn == 4 && target.GetAgency<DepartmentOfTheInterior>().HomeSystem != null)
			{
				// The else-if chain reads the manpower on turn 4 only while the minor keeps its
				// home system.
				manpower = target.GetAgency<DepartmentOfTheInterior>().HomeSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
			}
			else if (turn == 5)
			{
				events.EventRaised -= BattleTests.ChooseAsThePlayer;
				events.EventRaised -= alsoAtTheBattle;
			}
		});
		minor = target;
		home = position;
		manpowerAfterBattle = manpower;
		return game;
	}

	// The player's setup notification window starts the battle with its selected strategy; the outcome
	// selection window validates the capture.
	internal static void ChooseAsThePlayer(object sender, Cyrotor.Unity.Event.EventRaisedEventArgs e)
	{
		// Events for other empires are ignored. On the player's setup, start is pressed in the
		// matching notification window; on the outcome selection, the window is refreshed to fill
		// its table and the capture card is double-clicked.
		EventGroundBattleSetup setup = e.RaisedEvent as EventGroundBattleSetup;
		if (setup != null && setup.Empire == Gui.PlayerEmpire)
		{
			BattleTests.OpenTheNotificationWindow<NotificationGroundBattleSetup>(each => each.GroundBattle == setup.GroundBattle).gameObject.SendMessage("OnStartBattleCb", null);
		}
		EventGroundBattleOutcomeSelection selection = e.RaisedEvent as EventGroundBattleOutcomeSelection;
		if (selection != null && selection.Empire == Gui.PlayerEmpire)
		{
			// The player double-clicks the capture's card.
			GroundBattleOutcomeSelectionNotificationWindow window = (GroundBattleOutcomeSelectionNotificationWindow)BattleTests.OpenTheNotificationWindow<NotificationGroundBattleOutcomeSelection>(each => each.GroundBattle == selection.GroundBattle);
			window.RefreshNow();
			Array.Find(window.OutcomesTable.GetComponentsInChildren<GroundBattleOutcomeItem>(), item => item.GroundBattleOutcomeDefinition.Name == "GroundBattleOutcomeCapture").gameObject.SendMessage("OnDoubleClickCb", null);
		}
	}

	// The player clicks the notification, unless its window shows it already.
	private static NotificationWindow OpenTheNotificationWindow<T>(Predicate<T> match) where T : GuiNotification
	{
		// Takes the first player notification of type T that matches; a missing match makes the
		// next line throw.
		GuiNotification notification = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(each => each is T && match((T)each));
		// The notification is toggled only when its window is hidden or shows another
		// notification, so a window already showing it is left as is.
		if (!notification.NotificationWindow.Visible || notification.NotificationWindow.GuiNotification != notification)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(notification);
		}
		return notification.NotificationWindow;
	}

	[Fact]
	public void AGroundBattleWaitsForTheSidePlayedAtAScreenAndGivesTheAIsSideItsFirstEnabledStrategyOnce()
	{
		RecordingGameInterface serverOrders = RecordingGameInterface.BindServerPlayerController();
		PlayerRepository players = new GameObject("BattleTestsPlayers").AddComponent<PlayerRepository>();
		Steps.Run(players.BindServices(Services.ServiceContainer));
		Empire attacker = BattleTests.NewEmpire(0);
		Empire defender = BattleTests.NewEmpire(1);
		// The attacker is a graphical player who answers at a screen; the defender is headless, as
		// an AI.
		players.Register(new Player(attacker) { Type = PlayerType.Graphical });
		players.Register(new Player(defender) { Type = PlayerType.Headless });
		GroundBattleSpawnReport spawnReport = new GroundBattleSpawnReport();
		// Row 0 holds the attacker's strategies and row 1 the defender's. The defender's hold
		// carries a failure flag, so its first enabled strategy is the counterattack.
		spawnReport.AvailableStrategies = new GroundBattleSpawnReportAvailableStrategy[][]
		{
			new GroundBattleSpawnReportAvailableStrategy[] { BattleTests.NewStrategy("GroundBattleStrategyAssault") },
			new GroundBattleSpawnReportAvailableStrategy[] { BattleTests.NewStrategy("GroundBattleStrategyHold", "NotEnoughManpower"), BattleTests.NewStrategy("GroundBattleStrategyCounterattack") }
		};
		ServerGroundBattle battle = new ServerGroundBattle();
		// The empires and spawn report are written by reflection; the state reads them from the
		// battle.
		typeof(ServerGroundBattle).GetProperty("AttackerEmpire").SetValue(battle, attacker);
		typeof(ServerGroundBattle).GetProperty("DefenderEmpire").SetValue(battle, defender);
		typeof(ServerGroundBattle).GetProperty("SpawnReport").SetValue(battle, spawnReport);
		ServerGroundBattleState_WaitForStrategies state = new ServerGroundBattleState_WaitForStrategies(battle);

		state.Begin();
		// Two runs after Begin still give a single order: the AI side's strategy is chosen once,
		// and nothing is posted for the attacker, which waits for its player.
		state.Run();
		state.Run();

		OrderGroundBattleSelectDefenderStrategy order = Assert.IsType<OrderGroundBattleSelectDefenderStrategy>(Assert.Single(serverOrders.Orders));
		Assert.Equal("GroundBattleStrategyCounterattack", order.DefenderStrategyName.ToString());
	}

	private static GroundBattleSpawnReportAvailableStrategy NewStrategy(string name, params string[] failureFlags)
	{
		// Each failure flag becomes a StaticString; with no flags the array is empty, not null.
		return new GroundBattleSpawnReportAvailableStrategy { Name = new StaticString(name), FailureFlags = Array.ConvertAll(failureFlags, flag => new StaticString(flag)) };
	}

	private static GroundBattle NewClientBattle(ulong guid, bool finished)
	{
		GroundBattle battle = new GroundBattle();
		// The GUID and Finished flag are written by reflection, without a game.
		typeof(GroundBattle).GetProperty("GUID").SetValue(battle, new GameEntityGUID(guid));
		typeof(GroundBattle).GetProperty("Finished").SetValue(battle, finished);
		return battle;
	}

	// The battles come back from a save this way: their GUIDs and state set, then loaded.
	private static ServerGroundBattle NewBattle(ulong guid, ulong systemGUID, Type state)
	{
		ServerGroundBattle battle = new ServerGroundBattle();
		typeof(ServerGroundBattle).GetProperty("GUID").SetValue(battle, new GameEntityGUID(guid));
		typeof(ServerGroundBattle).GetProperty("DefenderColonizedStarSystemGUID").SetValue(battle, new GameEntityGUID(systemGUID));
		battle.State = state;
		battle.Load();
		return battle;
	}

	// From now on the player answers the battle setup screen when it comes up, choosing the given
	// play (or keeping the setup's); the battle waits for the player's answer.
	internal static BattleSetupScreenUser AnswerTheBattleSetupScreen(string play, bool advanced = false)
	{
		// The component goes on the GUI service's game object, so its Update runs every frame
		// until the setup screen is shown.
		BattleSetupScreenUser user = ((MonoBehaviour)Gui.GuiService).gameObject.AddComponent<BattleSetupScreenUser>();
		user.Play = play;
		user.Advanced = advanced;
		return user;
	}

	// The player at the battle setup screen: a moment after it is shown, steps with its next-play
	// button to the wanted play, then presses its start button.
	internal class BattleSetupScreenUser : MonoBehaviour
	{
		/// <summary>
		/// Name of the wanted play; null keeps the setup's play.
		/// </summary>
		public string Play;

		public bool Advanced;

		/// <summary>
		/// Index of the player's group in the encounter, set when the battle is started.
		/// </summary>
		public int GroupIndex;

		/// <summary>
		/// Set when the battle is started. Once it is non-null, Update no longer acts on the setup
		/// window.
		/// </summary>
		public ServerEncounter ServerEncounter;

		/// <summary>
		/// Empire index of each EventBattleReport raised after the start, in order.
		/// </summary>
		public List<int> ReportedEmpires = new List<int>();

		public List<GameEntityGUID> Reinforcements = new List<GameEntityGUID>();

		public BattleReportNotificationWindow ReportWindow;

		/// <summary>
		/// Counts only frames in which the setup window is shown and no encounter has been found
		/// yet.
		/// </summary>
		private int framesShown;

		private void Update()
		{
			// The report window is kept from the first frame it is shown, whatever the setup
			// screen's state.
			BattleReportNotificationWindow report = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(false);
			if (this.ReportWindow == null && report != null && report.Shown)
			{
				this.ReportWindow = report;
			}

			Prophet.BattleSetupNotificationWindow window = Gui.GuiService.GetWindow<Prophet.BattleSetupNotificationWindow>(false);
			// Frames 1 to 29 return here; on the 30th shown frame the answer is given.
			if (this.ServerEncounter != null || window == null || !window.Shown || ++this.framesShown < 30)
			{
				return;
			}

			NotificationBattleSetup notification = (NotificationBattleSetup)window.GuiNotification;
			// The player's group is the notification's left empire group.
			EncounterGroup group = notification.GetEncounter().Groups[notification.LeftEmpireGroupIndex];
			BattleGroupSetupPanel setup = window.LeftBattleGroupSetupPanel;
			// Reinforcements are collected only when both their title and their table are visible.
			if (setup.AvailableReinforcementTitle.Visible && setup.ReinforcementGarrisonPanelsTable.Visible)
			{
				this.Reinforcements.AddRange(setup.ReinforcementGarrisonPanelsTable.GetChildren<ReinforcementGarrisonSetupPanel>(false).Select(panel => panel.GuiBattleGarrison.GUID));
			}
			if (this.Advanced)
			{
				// The advanced play button opens the window with a card for each play: the wanted one is chosen there.
				window.gameObject.SendMessage("OnAdvancedPlayCb", null);
				AdvancedEncounterPlayModalWindow advanced = Gui.GuiService.GetWindow<AdvancedEncounterPlayModalWindow>(false);
				BattlePlayCard card = advanced.PlayCardsTable.GetChildren<BattlePlayCard>().Find(each => each.GuiBattlePlaySlot.Name == this.Play);
				advanced.gameObject.SendMessage("OnSelectPlayCb", card.gameObject);
				advanced.gameObject.SendMessage("OnStartBattleCb", null);
			}
			else
			{
				// Presses next-play until the setup's play is the wanted one, at most once per
				// available play, so a play that never comes up cannot loop forever. With Play
				// null, nothing is pressed.
				for (int i = 0; this.Play != null && group.Setup.PlayDefinition.Name != this.Play && i < group.AvailablePlays.Count; i++)
				{
					window.gameObject.SendMessage("OnNextPlayCb", null);
				}

				window.gameObject.SendMessage("OnStartBattleCb", null);
			}

			this.GroupIndex = group.Index;
			// If no server encounter has that GUID, the field stays null and the answer is given
			// again on a later frame.
			Services.GetService<IServerEncounterRepositoryService>().TryGetValue(notification.EncounterGUID, out this.ServerEncounter);
			// A new handler is added on each pass here; it records the empire of every battle
			// report raised afterwards.
			Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += (sender, e) =>
			{
				if (e.RaisedEvent is EventBattleReport)
				{
					this.ReportedEmpires.Add(((EventBattleReport)e.RaisedEvent).Empire.Index);
				}
			};
		}
	}
}
