/*
 * Gates the end of a turn through two validator lists. TryToEndTurn asks each validator, passing
 * false, and raises EndTurnRequested. It then calls EndTurn, which asks each can-execute validator
 * and raises EndTurnValidated only when every one of them passes. Turn is read from the current
 * game service on each access. GameClient_StateChange records the last state entered and forwards
 * that state's type.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The end of the turn: the turn of the current game, the validators that may hold the end of the
/// turn, and the last state the game client entered.
/// </summary>
public class EndTurnService : IEndTurnControl
{
	private readonly List<Func<bool, bool>> validators = new List<Func<bool, bool>>();

	private readonly List<Func<bool>> canExecuteValidators = new List<Func<bool>>();

	public event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	public event EventHandler EndTurnRequested;

	public event EventHandler EndTurnValidated;

	public event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

	public int Turn
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			// Returns 0 when there is no game service or no current game.
			return (gameService != null && gameService.Game != null) ? gameService.Game.Turn : 0;
		}
	}

	public GameClientState LastGameClientState { get; private set; }

	public EndTurnClientGameTimer EndTurnTimer { get; private set; }

	public bool CanEndTurn()
	{
		// Iterates a copy, so a validator may unregister itself during the call. The first false
		// stops the scan, and an empty list allows the turn.
		foreach (Func<bool, bool> validator in this.validators.ToArray())
		{
			if (!validator(false))
			{
				return false;
			}
		}
		return true;
	}

	public bool TryToEndTurn()
	{
		if (!this.CanEndTurn())
		{
			return false;
		}
		// EndTurnRequested fires before the can-execute validators run, so listeners are told even
		// when EndTurn then refuses.
		if (this.EndTurnRequested != null)
		{
			this.EndTurnRequested(this, EventArgs.Empty);
		}
		return this.EndTurn();
	}

	public bool EndTurn()
	{
		foreach (Func<bool> validator in this.canExecuteValidators.ToArray())
		{
			if (!validator())
			{
				return false;
			}
		}
		if (this.EndTurnValidated != null)
		{
			this.EndTurnValidated(this, EventArgs.Empty);
		}
		return true;
	}

	public void ChangeEndTurnTime(EndTurnClientGameTimer endTurnTimer)
	{
		this.EndTurnTimer = endTurnTimer;
	}

	public void RegisterValidator(Func<bool, bool> validator)
	{
		this.validators.Add(validator);
	}

	public void UnregisterValidator(Func<bool, bool> validator)
	{
		this.validators.Remove(validator);
	}

	public void RegisterCanExecuteValidator(Func<bool> validator)
	{
		this.canExecuteValidators.Add(validator);
	}

	public void UnregisterCanExecuteValidator(Func<bool> validator)
	{
		this.canExecuteValidators.Remove(validator);
	}

	/// <summary>
	/// Follows the states the game client enters.
	/// </summary>
	public void GameClient_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		GameClientState state = e.State as GameClientState;
		// Only the entry into a GameClientState counts; exits and other state types are ignored.
		if (e.Action != FiniteStateChangeAction.EnterState || state == null)
		{
			return;
		}
		this.LastGameClientState = state;
		if (this.GameClientStateChange != null)
		{
			this.GameClientStateChange(this, new GameClientStateChangeEventArgs(state.GetType()));
		}
	}
}
