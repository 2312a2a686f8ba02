/*
 * Something an effect zone can target, identified by GUID, empire, galaxy position and target
 * type, with a settable dirty flag.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IEffectZoneTarget
{
	bool EffectZoneTargetDirty { get; set; }

	Empire Empire { get; }

	GameEntityGUID GUID { get; }

	Cyrotor.Unity.Framework.GalaxyPosition GalaxyPosition { get; }

	StaticString TargetType { get; }
}
