/*
 * Gathers what is needed to price something: its costs, cost reductions, a buyout modifier and the
 * current stocks.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICostProvider
{
	float BuyoutCostModifier { get; }

	CostReduction[] CostReductions { get; }

	ICost[] Costs { get; }

	IStock[] CurrentStocks { get; }
}
