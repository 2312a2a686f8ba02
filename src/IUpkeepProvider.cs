/*
 * Exposes upkeep as text, as a total, and per resource name.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IUpkeepProvider
{
	string Upkeep { get; }

	float UpkeepTotalValue { get; }

	Dictionary<StaticString, float> UpkeepValues { get; }
}
