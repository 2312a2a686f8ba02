/*
 * A contract for an object that holds a GUI battle card. It reports its encounter entity,
 * transform, bounds, occlusion flags and visibility distances. It raises events when a simulation
 * property changes, when it docks and when destruction completes.
 */
using System;
using UnityEngine;

public interface IGuiBattleCardHolder
{
	event EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs> SimulationPropertyChanged;

	event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;

	event EventHandler DestructionComplete;

	EncounterEntity EncounterEntity
	{
		get;
	}

	GameEntityGUID FlotillaEncounterGUID
	{
		get;
	}

	Vector3 Position
	{
		get;
	}

	Quaternion Rotation
	{
		get;
	}

	float GuiBattleCardScaleFactor
	{
		get;
	}

	Bounds LocalBounds
	{
		get;
	}

	bool CheckOcclusionForGuiBattleCard
	{
		get;
	}

	bool CanOccludeOtherGuiBattleCards
	{
		get;
	}

	bool IsActive
	{
		get;
	}

	float VisibilityDistanceMin
	{
		get;
	}

	float VisibilityDistanceMax
	{
		get;
	}

	float VisibilityDistanceSimplified
	{
		get;
	}

	Empire Empire
	{
		get;
	}

	/// <summary>
	/// A docking callback that receives the role taken, the holder docked with, an initial position
	/// and a match GUID.
	/// </summary>
	void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID);
}
