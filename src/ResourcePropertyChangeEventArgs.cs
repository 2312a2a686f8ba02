using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Raised by the treasury when a resource property of a location changes by an amount.
/// </summary>
public class ResourcePropertyChangeEventArgs : EventArgs
{
	public ResourcePropertyChangeEventArgs(ResourceDefinition resourceDefinition, StaticString resourcePropertyName, SimulationObject location, float amount)
	{
		this.ResourceDefinition = resourceDefinition;
		this.ResourcePropertyName = resourcePropertyName;
		this.Location = location;
		this.Amount = amount;
	}

	public ResourceDefinition ResourceDefinition { get; private set; }

	public StaticString ResourcePropertyName { get; private set; }

	public SimulationObject Location { get; private set; }

	public float Amount { get; private set; }
}
