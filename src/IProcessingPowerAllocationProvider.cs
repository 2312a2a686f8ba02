/*
 * One processing power allocation: its amount, color, galaxy position, tooltip class and content,
 * a preview flag, and a Cancel action.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IProcessingPowerAllocationProvider
{
	void Cancel();

	Color Color { get; }

	GalaxyPosition GalaxyPosition { get; }

	bool IsPreview { get; }

	float ProcessingPowerAllocation { get; }

	string TooltipClass { get; }

	string TooltipContent { get; }
}
