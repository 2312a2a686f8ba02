/*
 * A game entity that holds curiosities. One AddCuriosity overload builds a curiosity from a GUID,
 * definition and empire count, with an optional effect. The other adds an existing one.
 * RemoveCuriosity releases by default. The entity also exposes its simulation object, contexts and
 * star system node.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICuriosityController : IGameEntity
{
	Curiosity AddCuriosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect effect = null);

	void AddCuriosity(Curiosity curiosity);

	GameEntityGUID GUID { get; }

	string LocalizedName { get; }

	void RemoveCuriosity(Curiosity curiosity, bool release = true);

	SimulationObject SimulationObject { get; }

	IEnumerable<SimulationObject> GetContexts();

	StarSystemNode GetNode();
}
