/*
 * Read-only hull data: size and role names, command points, slot multiplier and the names of the
 * weapons available.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IHullInfoProvider
{
	StaticString Size { get; }

	StaticString Role { get; }

	float CommandPoints { get; }

	float SlotMultiplier { get; }

	IEnumerable<StaticString> AvailableWeapons { get; }
}
