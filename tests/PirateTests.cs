using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Start")]
public class PirateTests
{
	// Their countdown of three turns ends twice in eight turn ends: first a lair faces each major empire,
	// then each lair launches a fleet; their power grows by five points a turn.
	[Fact]
	public void ThePiratesGainPowerSpawnALairByEachMajorEmpireAndThenItsFleets()
	{
		PirateTests.Start(7);
		Game game = (Game)Services.GetService<IGameService>().Game;
		IPiratesManagementService pirates = Services.GetService<IPiratesManagementService>();
		Assert.Equal(game.MajorEmpiresCount, pirates.Lairs.Count);
		Assert.All(pirates.Lairs, lair => Assert.IsType<MajorEmpire>(game.Empires[lair.TargetEmpireIndex]));
		Assert.Equal(pirates.Lairs.Count, pirates.PirateEmpire.GetAgency<DepartmentOfDefense>().Fleets.Count);
		Assert.Equal(5f * (game.Turn + 1), pirates.PowerPointsStock);
		Assert.Equal(2, pirates.PowerLevel.PowerLevel);
		Assert.Equal(pirates.PowerLevel.MinimumPowerPointsStock, pirates.GetNextPowerPointsThreshold());
	}

	// Each turn end moves a minor empire's relation with every major empire by its trend.
	[Fact]
	public void AMinorEmpiresRelationWithAMajorMovesByItsTrendEachTurn()
	{
		PirateTests.Start(3);
		Game game = (Game)Services.GetService<IGameService>().Game;
		foreach (MinorEmpire minorEmpire in game.EnumerableMinorEmpires)
		{
			DepartmentOfForeignAffairs foreignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Assert.Equal(1f * (game.Turn + 1), foreignAffairs.GetMinorRelationPoints(game.Empires[0]));
			Assert.Equal(1f, foreignAffairs.GetMinorRelationTrend(game.Empires[1]));
		}
	}

	private static string Start(int turns)
	{
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		Databases.Clear();
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			Assert.True(Program.Main(new string[] { "-empires", "2", "-turns", turns.ToString(), "-frames", "5000" }) == 0, log.ToString());
		}
		finally
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
		return log.ToString();
	}
}
