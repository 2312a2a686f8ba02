/*
 * Owner of a council: its empire, GUID, total population count, populations keyed by affinity, and
 * access to its Council.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICouncilOwner
{
	Empire Empire { get; }

	GameEntityGUID GUID { get; }

	int PopulationCount { get; }

	Dictionary<StaticString, Population> PopulationsByAffinity { get; }

	Council GetCouncil();
}
