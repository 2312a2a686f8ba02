/*
 * Lists the simulation descriptors that make up an object's effects, with the default class to
 * file them under.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectProvider
{
	Cyrotor.StaticString DefaultClass { get; }

	System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors();
}
