/*
 * Supplies what star labels draw from: minimum and maximum label widths, colours for owned,
 * allied, neutral and enemy systems, and the current layer. It also gives access to the encounter
 * repository and to the player's foreign affairs and commerce departments.
 */
using Cyrotor;
using UnityEngine;

public interface IStarLabelInfoProvider
{
	float RealMinimumLabelWidth { get; }

	float RealMaximumLabelWidth { get; }

	Color OwnedSystemColorProperty { get; }

	Color AlliedSystemColorProperty { get; }

	Color NeutralSystemColorProperty { get; }

	Color EnemySystemColorProperty { get; }

	StaticString CurrentLayerDescriptor { get; }

	WeakReference<IEncounterRepositoryService> EncounterRepositoryService { get; }

	DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs { get; }

	DepartmentOfCommerce PlayerDepartmentOfCommerce { get; }
}
