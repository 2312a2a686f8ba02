/*
 * Pairs a GUI element with one simulation descriptor so effect panels can list its effects under a
 * default class. The descriptor is either given directly or looked up by name in the simulation
 * descriptor database. GetDescriptors yields it when present and nothing otherwise.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiDescriptorEffect : GuiWrapper, IDescriptorEffectProvider
{
	public GuiDescriptorEffect(StaticString guiElementName, StaticString simulationDescriptorName, StaticString defaultClass) : base(guiElementName)
	{
		global::Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Gui.AssertNotNull(database);
		SimulationDescriptor simulationDescriptor;
		// The TryGetValue result is ignored, and whatever it outputs is stored. If that is null,
		// GetDescriptors yields an empty sequence.
		database.TryGetValue(simulationDescriptorName, out simulationDescriptor);
		this.SimulationDescriptor = simulationDescriptor;
		this.DefaultClass = defaultClass;
	}

	public GuiDescriptorEffect(StaticString guiElementName, SimulationDescriptor simulationDescriptor, StaticString defaultClass) : base(guiElementName)
	{
		this.SimulationDescriptor = simulationDescriptor;
		this.DefaultClass = defaultClass;
	}

	public SimulationDescriptor SimulationDescriptor { get; private set; }

	public StaticString DefaultClass { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.SimulationDescriptor != null)
		{
			yield return this.SimulationDescriptor;
		}
		yield break;
	}
}
