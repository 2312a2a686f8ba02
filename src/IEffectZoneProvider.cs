/*
 * A positioned game entity with a simulation object and an empire, owning an effect zone.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IEffectZoneProvider : IGameEntityWithGalaxyPosition, ISimulationObjectProvider, IEmpireProvider
{
	EffectZone EffectZone { get; }
}
