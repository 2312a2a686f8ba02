/*
 * Common contract for an entity taking part in an encounter. It exposes a GUID, status, type,
 * prerequisite context, simulation object, and sub-entities both as a sequence and as a list. Tags
 * and filtering are always judged relative to a reference entity. The AtTime variants take a time
 * value so they can answer for a given moment rather than now.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IEncounterEntity
{
	GameEntityGUID EncounterEntityGUID { get; }

	EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity);

	EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity);

	/// <summary>
	/// Walks up to a parent that passes the filter, as seen from referenceEntity.
	/// </summary>
	IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);

	IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);

	/// <summary>
	/// Fills the caller's result list by ref instead of returning a new sequence, so one list can
	/// be reused across calls.
	/// </summary>
	void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result);

	IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity);

	PrerequisiteContext PrerequisiteContext { get; }

	EncounterEntityStatus Status { get; }

	IEnumerable<IEncounterEntity> SubEntities { get; }

	List<IEncounterEntity> SubEntitiesList { get; }

	EncounterEntityType Type { get; }

	SimulationObject SimulationObject { get; }
}
