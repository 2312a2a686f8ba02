using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

[Collection("Databases")]
public class DiplomacyTests
{
	[Fact]
	public void TheWarManagerFindsTheWarBetweenTwoEmpiresAndAgesItsWarsAtTurnEnd()
	{
		Database<SimulationDescriptor> descriptors = Databases.GetOrCreateDatabase<SimulationDescriptor>();
		descriptors.Touch(new SimulationDescriptor("IsWarAttacker", "War"));
		descriptors.Touch(new SimulationDescriptor("IsWarDefender", "War"));
		Empire attacker = DiplomacyTests.NewEmpire(0);
		Empire defender = DiplomacyTests.NewEmpire(1);
		Empire bystander = DiplomacyTests.NewEmpire(2);
		WarInstance war = new WarInstance(new GameEntityGUID(42UL));
		war.AttackerGroup = new WarGroup(war, WarGroup.Role.Attacker);
		war.DefenderGroup = new WarGroup(war, WarGroup.Role.Defender);
		war.AttackerGroup.AddEmpire(attacker).TransferWarPoints(25f, "Battle");
		war.AttackerGroup.OnOpponentEmpireAdded(war.DefenderGroup.AddEmpire(defender));
		DiplomaticWarManager manager = new GameObject("DiplomacyTests").AddComponent<DiplomaticWarManager>();
		manager.Register(war);

		WarInstance found;
		Assert.True(manager.TryGetWarInstanceOpposingEmpires(defender, attacker, out found));
		Assert.Same(war, found);
		Assert.False(manager.TryGetWarInstanceOpposingEmpires(attacker, bystander, out found));
		Assert.True(defender.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(0).SimulationObject.HasTag("IsWarDefender"));
		Assert.True(attacker.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(1).SimulationObject.HasTag("IsWarAttacker"));

		((IDiplomaticWarRepositoryControl)manager).OnClientEndTurn();

		Assert.Equal(1, war.Duration);
		Assert.Equal(WarInstance.WarExhaustTrendCap, war.AttackerGroup.WarExhaust);
		Assert.Equal(0f, war.DefenderGroup.WarExhaust);
	}

	private static Empire NewEmpire(int index)
	{
		Empire empire = new Empire(new GameEntityGUID((ulong)(100 + index)), "DiplomacyTestsEmpire" + index, null, index);
		empire.Index = index;
		empire.AddAgency(new DepartmentOfForeignAffairs(empire));
		return empire;
	}
}
