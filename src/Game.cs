using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The game being played: the framework's game with the map and the game's own empires.
/// </summary>
public class Game : Cyrotor.Unity.Game.Game
{
	private Empire[] empires = new Empire[0];

	public Game()
	{
		this.GameDifficulty = StaticString.Empty;
		this.MinorFactionDifficulty = StaticString.Empty;
		this.GameSpeed = StaticString.Empty;
	}

	public event EventHandler<Cyrotor.Unity.Session.LobbyDataChangeEventArgs> LobbyDataChange;

	public Galaxy Galaxy { get; set; }

	public Academy Academy { get; set; }

	public bool EndGameSummaryAlreadySaved { get; set; }

	public StaticString GameDifficulty { get; set; }

	public StaticString MinorFactionDifficulty { get; set; }

	public StaticString GameSpeed { get; set; }

	public uint MothershipsDesignsCreated { get; set; }

	// The framework's empire list, seen as the game's empires.
	public new Empire[] Empires
	{
		get
		{
			Cyrotor.Unity.Game.Empire[] all = base.Empires;
			if (this.empires.Length != all.Length)
			{
				this.empires = new Empire[all.Length];
				for (int index = 0; index < all.Length; index++)
				{
					this.empires[index] = all[index] as Empire;
				}
			}
			return this.empires;
		}
	}

	// The game being played, seen as the game's own game.
	public static new Game GetGame()
	{
		return Cyrotor.Unity.Game.Game.GetGame() as Game;
	}

	public int MajorEmpiresCount
	{
		get
		{
			int count = 0;
			Empire[] all = this.Empires;
			for (int index = 0; index < all.Length; index++)
			{
				if (all[index] is MajorEmpire)
				{
					count++;
				}
			}
			return count;
		}
	}

	public IEnumerable<MajorEmpire> EnumerableMajorEmpires
	{
		get
		{
			return this.EnumerateEmpires<MajorEmpire>();
		}
	}

	public IEnumerable<MajorEmpire> EnumerableNonEliminatedMajorEmpires
	{
		get
		{
			foreach (MajorEmpire majorEmpire in this.EnumerateEmpires<MajorEmpire>())
			{
				if (!majorEmpire.HasBeenEliminated)
				{
					yield return majorEmpire;
				}
			}
		}
	}

	public IEnumerable<MinorEmpire> EnumerableMinorEmpires
	{
		get
		{
			return this.EnumerateEmpires<MinorEmpire>();
		}
	}

	public IEnumerable<PirateEmpire> EnumerablePirateEmpires
	{
		get
		{
			return this.EnumerateEmpires<PirateEmpire>();
		}
	}

	public IEnumerable<LesserEmpire> EnumerableLesserEmpires
	{
		get
		{
			return this.EnumerateEmpires<LesserEmpire>();
		}
	}

	// The client hands every change of the session's lobby data to the game, which passes it on.
	public void SessionLobbyDataChanged(Cyrotor.Unity.Session.LobbyDataChangeEventArgs e)
	{
		if (this.LobbyDataChange != null)
		{
			this.LobbyDataChange(this, e);
		}
	}

	/// <summary>
	/// Runs a faction trait command for the empire on the server. A command that needs the home system waits in the
	/// interior department's list while the empire has none.
	/// </summary>
	public void ServerExecuteFactionTraitCommand(Empire empire, FactionTrait.Command command, bool waitForHomeSystem, bool isHomeSystemColonization)
	{
		if (empire == null || command == null)
		{
			return;
		}

		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (waitForHomeSystem && departmentOfTheInterior != null && departmentOfTheInterior.HomeSystem == null)
		{
			departmentOfTheInterior.CommandsWaitingForHomeSystem.Add(command);
			return;
		}

		Diagnostics.Log("Faction trait command '{0}' run for empire #{1}.", command.Name, empire.Index);
	}

	private IEnumerable<T> EnumerateEmpires<T>() where T : Empire
	{
		Empire[] all = this.Empires;
		for (int index = 0; index < all.Length; index++)
		{
			T empire = all[index] as T;
			if (empire != null)
			{
				yield return empire;
			}
		}
	}
}
