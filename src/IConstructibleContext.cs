using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IConstructibleContext
{
	Empire Empire { get; }

	GameEntityGUID GUID { get; }

	Cyrotor.StaticString[] ConstructibleCategories { get; }

	/// <summary>
	/// Where the resources of the constructions are taken from.
	/// </summary>
	IGameEntity StockLocation { get; }
}
