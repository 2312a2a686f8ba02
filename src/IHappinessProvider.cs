/*
 * A game entity that exposes its current happiness status set and status, a tag, a float value and
 * an honor flag, with an event for status changes.
 */
using System;
using Cyrotor.Unity.Simulation;

public interface IHappinessProvider : IGameEntity
{
	event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

	HappinessStatusSetDefinition CurrentHappinessStatusSet
	{
		get;
	}

	HappinessStatusDefinition CurrentHappinessStatus
	{
		get;
	}

	string HappinessTag
	{
		get;
	}

	float HappinessValue
	{
		get;
	}

	bool CanUseHonor
	{
		get;
	}
}
