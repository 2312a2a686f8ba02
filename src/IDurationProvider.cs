/*
 * Gives a total duration and the remaining turns, each paired with a localization key for its
 * text.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDurationProvider
{
	Cyrotor.StaticString DurationLocalizationKey { get; }

	int DurationTurns { get; }

	int RemainingTurns { get; }

	Cyrotor.StaticString RemainingTurnsLocalizationKey { get; }
}
