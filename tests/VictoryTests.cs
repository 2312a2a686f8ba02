using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Databases")]
public class VictoryTests
{
	[Fact]
	public void AnEmpireMeetingAConditionWinsItAtTheEndingCheckAndAConditionNotMetGivesNoVictory()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		Database<VictoryConditionDefinition> database = Databases.GetOrCreateDatabase<VictoryConditionDefinition>();
		// A game launched by another test leaves the data's victory conditions there.
		database.Clear();
		database.LoadXml(new StringReader("<Datatable><VictoryConditionDefinition Name=\"VictoryEarly\"><InterpreterPrerequisite>Turn &gt;= 2</InterpreterPrerequisite></VictoryConditionDefinition><VictoryConditionDefinition Name=\"VictoryLate\"><InterpreterPrerequisite>Turn &gt;= 5</InterpreterPrerequisite></VictoryConditionDefinition></Datatable>"));
		// The start loads the victory conditions of its data only into an empty database.
		try
		{
			Game game = new Game();
			MajorEmpire winner = new MajorEmpire(repository.GenerateGUID(), "Empire0", new MajorFaction { Name = "Faction" }, 0);
			game.AddEmpire(winner);
			MajorEmpire eliminated = new MajorEmpire(repository.GenerateGUID(), "Empire1", new MajorFaction { Name = "Faction" }, 1);
			eliminated.HasBeenEliminated = true;
			game.AddEmpire(eliminated);
			VictoryManager victoryManager = new UnityEngine.GameObject("Victory").AddComponent<VictoryManager>();
			IEnumerator loading = victoryManager.LoadGame(game);
			while (loading.MoveNext())
			{
			}
			List<VictoryConditionRaisedEventArgs> raised = new List<VictoryConditionRaisedEventArgs>();
			victoryManager.VictoryConditionRaised += (sender, e) => raised.Add(e);

			Dictionary<string, List<int>> victorious = new Dictionary<string, List<int>>();
			victoryManager.ServerCheckForVictoryConditions(null, 3, victorious);

			Assert.Equal(new[] { 0 }, Assert.Single(victorious, pair => pair.Key == "VictoryEarly").Value);
			Assert.DoesNotContain("VictoryLate", victorious.Keys);
			Assert.Same(winner, Assert.Single(raised).Empire);
			winner.AchieveVictory("VictoryEarly");
			victorious.Clear();
			victoryManager.ServerCheckForVictoryConditions(null, 4, victorious);
			Assert.Empty(victorious);
		}
		finally
		{
			database.Clear();
		}
	}
}
