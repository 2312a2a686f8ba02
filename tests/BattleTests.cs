using System;
using System.Collections;
using System.Collections.Generic;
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
		report.OpponentInitManPowers = new float[] { 60f, 40f };
		report.OpponentTotalManPowers = new float[] { 100f, 100f };
		report.OpponentFinalManPowers = new float[] { 30f, 10f };
		Assert.Equal(GroundBattleResult.MinorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		Assert.Equal(GroundBattleResult.MinorDefeat, report.GetOpponentResult(GroundBattleOpponent.Defender));
		report.OpponentFinalManPowers = new float[] { 59f, 1f };
		Assert.Equal(GroundBattleResult.MajorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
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
		ServerGroundBattleRepository repository = new GameObject("BattleTestsGroundBattles").AddComponent<ServerGroundBattleRepository>();
		BattleTests.Run(repository.BindServices(Services.ServiceContainer));
		ServerGroundBattle finished = BattleTests.NewBattle(77UL, 78UL, typeof(ServerGroundBattleState_Finished));
		ServerGroundBattle waiting = BattleTests.NewBattle(90UL, 91UL, typeof(ServerGroundBattleState_WaitForNextTurn));
		repository.Register(finished);
		repository.Register(waiting);
		Assert.Same(finished, repository.GetServerGroundBattleBySystemGUID(new GameEntityGUID(78UL)));
		// The turn's main phase runs the battles: this one reaches its end.
		finished.Update();

		new GameServerState_Turn_FinishedAndLocked((GameServer)RuntimeHelpers.GetUninitializedObject(typeof(GameServer))).End(false);

		Assert.Same(waiting, Assert.Single(repository));
	}

	[Fact]
	public void AFleetMayAttackAnotherEmpiresFleetOnlyWhileTheirRelationIsAtWar()
	{
		BattleTests.Load<DiplomaticAbilityDefinition>("DiplomaticAbilities.xml");
		BattleTests.Load<DiplomaticRelationState>("DiplomaticRelationStates.xml");
		Empire attacker = BattleTests.NewEmpire(0);
		Empire defender = BattleTests.NewEmpire(1);
		Fleet attackingFleet = new Fleet(new GameEntityGUID(201UL)) { Empire = attacker };
		Fleet defendingFleet = new Fleet(new GameEntityGUID(202UL)) { Empire = defender };
		DepartmentOfForeignAffairs foreignAffairs = attacker.GetAgency<DepartmentOfForeignAffairs>();
		List<FailureInfo> failures = new List<FailureInfo>();

		foreignAffairs.SetDiplomaticRelationState(defender, DiplomaticRelationState.Names.Major.War, false);
		Assert.True(foreignAffairs.CanAttack(attackingFleet, defendingFleet, failures));

		foreignAffairs.SetDiplomaticRelationState(defender, DiplomaticRelationState.Names.Major.Peace, false);
		Assert.False(foreignAffairs.CanAttack(attackingFleet, defendingFleet, failures));
		Assert.Equal("CannotAttackNotAtWar", Assert.Single(failures).ToString());
	}

	[Fact]
	public void AValidatedEncounterReportAppliesTheBattleToTheFleetsThenFinalizesTheEncounter()
	{
		RecordingGameInterface serverOrders = RecordingGameInterface.BindServerPlayerController();
		ServerEncounter serverEncounter = new ServerEncounter(new GameEntityGUID(401UL));
		serverEncounter.PostStateChange(typeof(ServerEncounterState_ReportValidated));

		serverEncounter.Update();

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
		Assert.Contains(scouts.Ships, ship => ship.GetPropertyValue(SimulationProperties.Ship.Health) < ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth));
	}

	[Fact]
	public void ThePlayChosenOnTheBattleSetupScreenIsThePlayItsGroupFightsWith()
	{
		Fleet scouts;
		Fleet enemy;
		BattleSetupScreenUser user = BattleTests.AttackAnEnemyFleetWithScouts("EncounterPlayDefense", out scouts, out enemy);

		BattleSimulationGroup[] groups = user.ServerEncounter.BattleSimulation.Groups;
		Assert.Equal("EncounterPlayDefense", groups[user.GroupIndex].PlayDefinition.Name.ToString());
		// Nobody chose for the AI's group: it fights with its setup's default play.
		Assert.Equal("EncounterPlayAssault", groups[1 - user.GroupIndex].PlayDefinition.Name.ToString());
	}

	// The player's fleet of three scouts attacks the other empire's first fleet at war; the player
	// answers the battle setup screen, choosing the given play (or keeping the setup's).
	private static BattleSetupScreenUser AttackAnEnemyFleetWithScouts(string play, out Fleet scouts, out Fleet enemy)
	{
		Fleet attacking = null;
		Fleet attacked = null;
		BattleSetupScreenUser user = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 1)
			{
				attacked = other.GetAgency<DepartmentOfDefense>().Fleets[0];
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				player.PostOrder(new OrderChangeDiplomaticRelationState(0, 1, DiplomaticRelationState.Names.Major.War, true));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacked.NodePosition, designs));
				user = BattleTests.AnswerTheBattleSetupScreen(play);
			}
			else if (turn == 2)
			{
				attacking = empire.GetAgency<DepartmentOfDefense>().Fleets[1];
				EntityActionDefinition attack = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(0, attack, attacking, attack.BuildEntityActionContext(attacking, attacked)));
			}
		});
		scouts = attacking;
		enemy = attacked;
		return user;
	}

	private static void Load<T>(string fileName)
	{
		Database<T> database = Databases.GetOrCreateDatabase<T>();
		if (database.Count == 0)
		{
			database.LoadXmlFile(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", fileName));
		}
	}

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
		BattleTests.Run(repository.BindServices(Services.ServiceContainer));
		GroundBattle finished = BattleTests.NewClientBattle(81UL, true);
		GroundBattle ongoing = BattleTests.NewClientBattle(82UL, false);
		repository.Register(finished);
		repository.Register(ongoing);

		new GameClientState_Turn_FinishedAndLocked((GameClient)RuntimeHelpers.GetUninitializedObject(typeof(GameClient))).End(false);

		Assert.Same(ongoing, Assert.Single(repository));
	}

	private static GroundBattle NewClientBattle(ulong guid, bool finished)
	{
		GroundBattle battle = new GroundBattle();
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

	private static void Run(IEnumerator steps)
	{
		while (steps.MoveNext())
		{
			IEnumerator inner = steps.Current as IEnumerator;
			if (inner != null)
			{
				BattleTests.Run(inner);
			}
		}
	}

	// From now on the player answers the battle setup screen when it comes up, choosing the given
	// play (or keeping the setup's); the battle waits for the player's answer.
	internal static BattleSetupScreenUser AnswerTheBattleSetupScreen(string play)
	{
		BattleSetupScreenUser user = ((MonoBehaviour)Gui.GuiService).gameObject.AddComponent<BattleSetupScreenUser>();
		user.Play = play;
		return user;
	}

	// The player at the battle setup screen: a moment after it is shown, steps with its next-play
	// button to the wanted play, then presses its start button.
	internal class BattleSetupScreenUser : MonoBehaviour
	{
		public string Play;

		public int GroupIndex;

		public ServerEncounter ServerEncounter;

		private int framesShown;

		private void Update()
		{
			Prophet.BattleSetupNotificationWindow window = Gui.GuiService.GetWindow<Prophet.BattleSetupNotificationWindow>(false);
			if (this.ServerEncounter != null || window == null || !window.Shown || ++this.framesShown < 30)
			{
				return;
			}

			NotificationBattleSetup notification = (NotificationBattleSetup)window.GuiNotification;
			EncounterGroup group = notification.GetEncounter().Groups[notification.LeftEmpireGroupIndex];
			for (int i = 0; this.Play != null && group.Setup.PlayDefinition.Name != this.Play && i < group.AvailablePlays.Count; i++)
			{
				window.gameObject.SendMessage("OnNextPlayCb", null);
			}

			window.gameObject.SendMessage("OnStartBattleCb", null);
			this.GroupIndex = group.Index;
			Services.GetService<IServerEncounterRepositoryService>().TryGetValue(notification.EncounterGUID, out this.ServerEncounter);
		}
	}
}
