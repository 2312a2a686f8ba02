/*
 * Carries what a cost is resolved against: the empire, a simulation object, and the stock location
 * as both a game entity and a simulation object.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICostResolutionContext
{
	Empire Empire { get; }

	Cyrotor.Unity.Simulation.SimulationObject SimulationObject { get; }

	Cyrotor.Unity.Simulation.SimulationObject StockLocationSimulationObject { get; }

	IGameEntity StockLocation { get; }
}
