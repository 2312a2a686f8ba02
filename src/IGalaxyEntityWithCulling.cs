/*
 * What culling needs from a galaxy view entity: a Transform and bounding sphere radius, a Static
 * flag, and settable Visible and InternalIndex values.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IGalaxyEntityWithCulling
{
	bool Visible { get; set; }

	bool Static { get; }

	float BoundingSphereRadius { get; }

	int InternalIndex { get; set; }

	Transform Transform { get; }
}
