using System;

/// <summary>
/// The start: does the engine's part for the game (creates its objects and runs their frames).
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("player: the game's start is not joined up yet.");
		return 0;
	}
}
