/*
 * An empire-owned entity carrying a fog-of-war diff and a settable dirty flag for it.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IFogOfWarProviderEntity : IEmpireProvider
{
	VisibilityController.FogOfWarDiff FogOfWarDiffData { get; }

	bool FogOfWarDirty { get; set; }
}
