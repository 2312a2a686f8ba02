using System;
using System.IO;
using Xunit;

[CollectionDefinition("Start", DisableParallelization = true)]
public class StartCollection
{
}

[Collection("Start")]
public class StartTests
{
	[Fact]
	public void TheGameStartsPlaysTwoTurnsAndQuits()
	{
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		int exitCode;
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			exitCode = Program.Main(new string[] { "-empires", "2", "-turns", "2", "-frames", "5000" });
		}
		finally
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
		string text = log.ToString();
		Assert.True(exitCode == 0, text);
		Assert.Contains("[server] turn 0: GameServerState_Turn_Ended", text);
		Assert.Contains("[server] turn 1: GameServerState_Turn_Ended", text);
		Assert.Contains("empire Empire#1", text);
	}
}
