/*
 * Contract for anything that can be built. It joins the cost, prerequisite and meta-prerequisite
 * providers and restates their members: costs, reductions, stocks, buyout modifier and
 * prerequisites. It adds a name, category, subcategory, tags, and tags of contexts to ignore.
 * Default classes and descriptors come in two sets, one for the built state and one for the
 * in-queue state. It also gives population events and checks availability for an empire on a
 * context entity.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IConstructible : ICostProvider, Cyrotor.Unity.Framework.IPrerequisiteProvider, Cyrotor.Unity.Framework.IMetaPrerequisiteProvider
{
	float BuyoutCostModifier { get; }

	Cyrotor.StaticString Category { get; }

	CostReduction[] CostReductions { get; }

	ICost[] Costs { get; }

	IStock[] CurrentStocks { get; }

	Cyrotor.StaticString DefaultClass { get; }

	Cyrotor.StaticString DefaultClassInQueue { get; }

	IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors();

	IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptorsInQueue();

	Cyrotor.Tags IgnoreContextTags { get; }

	bool IsAvailableOnContext(Empire empire, IGameEntity context);


	Cyrotor.StaticString Name { get; }

	IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; }

	Cyrotor.Unity.Framework.Prerequisite[] Prerequisites { get; }

	Cyrotor.StaticString SubCategory { get; }

	Cyrotor.Tags Tags { get; }
}
