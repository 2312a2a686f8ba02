/*
 * Holds the current layer descriptor. ChangeLayerDescriptor asks for a new one, and listeners
 * learn of changes through LayerDescriptorChanged.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ILayerService : IService
{
	event System.EventHandler<LayerDescriptorChangedEventArgs> LayerDescriptorChanged;

	StaticString LayerDescriptorCurrent { get; }

	void ChangeLayerDescriptor(StaticString layerDescriptor);
}
