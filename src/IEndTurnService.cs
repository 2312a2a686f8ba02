using System;
using Cyrotor.Unity.Framework;

/// <summary>
/// The turn counter and the end of the turn: who may end it (validators), the request to end it,
/// and the client state changes on the way.
/// </summary>
public interface IEndTurnService : IService
{
	event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	event EventHandler EndTurnRequested;

	event EventHandler EndTurnValidated;

	event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

	int Turn { get; }

	bool CanEndTurn();

	bool TryToEndTurn();

	void ChangeEndTurnTime(EndTurnClientGameTimer endTurnTimer);

	void RegisterValidator(Func<bool, bool> validator);

	void UnregisterValidator(Func<bool, bool> validator);

	void RegisterCanExecuteValidator(Func<bool> validator);

	void UnregisterCanExecuteValidator(Func<bool> validator);
}
