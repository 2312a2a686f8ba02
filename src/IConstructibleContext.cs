/*
 * A cost resolution context that also carries a GUID and a list of constructible category names.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IConstructibleContext : ICostResolutionContext
{
	GameEntityGUID GUID { get; }

	Cyrotor.StaticString[] ConstructibleCategories { get; }
}
