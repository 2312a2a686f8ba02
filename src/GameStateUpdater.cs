using Cyrotor.Unity.Game;

/// <summary>
/// Updates, for a game interface in the state T, every agency that asks to be updated in T.
/// </summary>
public static class GameStateUpdater
{
	public static void UpdateAgencies<T>(GameInterface gameInterface)
	{
		if (gameInterface == null || gameInterface.Game == null)
		{
			return;
		}
		Empire[] empires = gameInterface.Game.Empires;
		for (int index = 0; index < empires.Length; index++)
		{
			if (empires[index] == null)
			{
				continue;
			}
			foreach (Agency agency in empires[index].Agencies)
			{
				IGameStateUpdatable<T> updatable = agency as IGameStateUpdatable<T>;
				if (updatable != null)
				{
					updatable.Update(gameInterface);
				}
			}
		}
	}
}
