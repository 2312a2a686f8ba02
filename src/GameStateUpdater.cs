using System.Collections.Generic;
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
			IReadOnlyList<Cyrotor.Unity.Game.Agency> agencies = empires[index].Agencies;
			for (int agencyIndex = 0; agencyIndex < agencies.Count; agencyIndex++)
			{
				IGameStateUpdatable<T> updatable = agencies[agencyIndex] as IGameStateUpdatable<T>;
				if (updatable != null)
				{
					updatable.Update(gameInterface);
				}
			}
		}
	}
}
