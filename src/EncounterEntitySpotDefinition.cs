using System;
using UnityEngine;

/// <summary>
/// A place of an encounter arena where an additional entity (an effect area, ...) can stand: the
/// kinds of entities it accepts and the one it holds by default.
/// </summary>
public class EncounterEntitySpotDefinition
{
	public EncounterEntitySpotDefinition()
	{
		this.ValidEntityTypes = new EncounterEntityType[0];
	}

	public Vector3 Position { get; set; }

	public float Radius { get; set; }

	/// <summary>
	/// A static spot always holds its default entity; the others take one the node provides.
	/// </summary>
	public bool IsStatic { get; set; }

	public EncounterEntityDefinition DefaultEntity { get; set; }

	public EncounterEntityType[] ValidEntityTypes { get; set; }

	/// <summary>
	/// Any type fits a spot that lists none.
	/// </summary>
	public bool IsEntityTypeValid(EncounterEntityType entityType)
	{
		return this.ValidEntityTypes.Length == 0 || Array.IndexOf(this.ValidEntityTypes, entityType) >= 0;
	}
}
