/*
 * Carries the entity, the simulation property name, its new value and the change in value when
 * OnUpdateSimulationProperty raises SimulationPropertyChanged.
 */
#region

using System;
using Cyrotor;

#endregion

public class GalaxyEncounterEntitySimulationPropertyChangedEventArgs : EventArgs
{
	public GalaxyEncounterEntitySimulationPropertyChangedEventArgs(GalaxyEncounterEntity entity, StaticString propertyName, float newValue, float deltaValue)
	{
		this.Entity = entity;
		this.PropertyName = propertyName;
		this.NewValue = newValue;
		this.DeltaValue = deltaValue;
	}

	public GalaxyEncounterEntity Entity { get; private set; }

	public StaticString PropertyName { get; private set; }

	public float NewValue { get; private set; }

	public float DeltaValue { get; private set; }
}
