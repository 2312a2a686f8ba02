/*
 * Exposes a terraformation definition with the planet type and gameplay types. For a given
 * simulation context, it gives the Fidsi and population deltas as text.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface ITerraformationConstructibleProvider
{
	PlanetTerraformationDefinition TerraformationConstructible { get; }

	StaticString PlanetType { get; }

	List<StaticString> PlanetGameplayTypes { get; }

	string GetFidsiDelta(SimulationObject context, GuiSimulationProperty simulationProperty);

	string GetPopulationDelta(SimulationObject context);
}
