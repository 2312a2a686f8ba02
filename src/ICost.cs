/*
 * Describes one cost: the resource it is paid in, a value that may depend on an interpreter
 * context, and two instant-payment flags.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICost
{
	float GetValue(InterpreterContext context = null);

	bool Instant { get; }

	bool InstantOnCompletion { get; }

	StaticString ResourceName { get; }
}
