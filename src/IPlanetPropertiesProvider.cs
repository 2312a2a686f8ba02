/*
 * A planet's type, size and gameplay types, plus its colonization status for a given empire.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IPlanetPropertiesProvider
{
	List<StaticString> PlanetGameplayTypes { get; }

	StaticString PlanetType { get; }

	StaticString PlanetSize { get; }

	string GetColonizationStatus(Empire empire);
}
