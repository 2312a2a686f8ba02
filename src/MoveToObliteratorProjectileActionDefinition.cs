/*
 * Defines the over-time movement action for an ObliteratorProjectile. Its timing values are loaded
 * from XML and scaled by the shared static ObliteratorProjectile.SpeedMultiplier.
 * BuildEntityActionContext turns four positional parameters into an
 * EntityActionContext_ObliteratorProjectileMovement, and BuildEntityAction pairs that context with
 * the projectile to make a MoveToObliteratorProjectileAction. After loading, PostDeserialization
 * logs an error when DurationInSeconds is not positive.
 */
using System.Xml.Serialization;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Localization;

using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;


[XmlRoot("MoveToObliteratorProjectileAction")]
[XmlType("MoveToObliteratorProjectileAction")]
public class MoveToObliteratorProjectileActionDefinition : EntityActionDefinition
{
	#region Properties

	[XmlAttribute]
	public float DepartureDelayInSeconds { get; private set; }

	public float DepartureDelayInSecondsWithModifier
	{
		get
		{
			// A higher speed shortens the delay: 2 seconds at multiplier 4 gives 0.5. A multiplier
			// of zero or below leaves the raw delay unchanged.
			if (ObliteratorProjectileSpeedMultiplier > 0.0f)
				return DepartureDelayInSeconds / ObliteratorProjectileSpeedMultiplier;

			return DepartureDelayInSeconds;
		}
	}

	[XmlAttribute]
	public float TurnBeginEstimatedDurationInSeconds { get; private set; }

	/// <summary>
	/// Assuming a Multiplier of 1. Time in seconds to move the fleet by one real move.
	/// </summary>
	[XmlAttribute]
	public float DurationInSeconds { get; private set; }

	/// <summary>
	/// Time in seconds to get the projectile to its destination.
	/// </summary>
	public float DurationInSecondsWithModifier
	{
		get
		{
			// Example: 3 seconds at multiplier 1.5 gives 2 seconds.
			return DurationInSeconds / ObliteratorProjectileSpeedMultiplier;
		}
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool IsContextNeeded
	{
		get { return true; }
	}

	private float ObliteratorProjectileSpeedMultiplier
	{
		// The static value is read on every access, so a change to it affects both scaled
		// properties at once.
		get { return ObliteratorProjectile.SpeedMultiplier; }
	}

	#endregion
	#region EntityAction
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{

		if (!(initiator is ObliteratorProjectile))
		{
			Game.LogError("The EntityAction could not be created because the initiator is not a ObliteratorProjectile", new object[0]);
			return null;
		}

		EntityActionContext_ObliteratorProjectileMovement contextVector = context as EntityActionContext_ObliteratorProjectileMovement;

		// Both failure paths log an error and return null, so callers must handle a missing
		// action.
		if (contextVector == null)
		{
			Game.LogError("The context must be a EntityActionContext_Vector.", new object[0]);
			return null;
		}

		return new MoveToObliteratorProjectileAction(entityActionID, this, initiator as ObliteratorProjectile, contextVector);
	}

	#endregion

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// At least four parameters are required, but each one is type-checked on its own. A
		// parameter of the wrong type falls back to GalaxyPosition.Zero or false instead of
		// failing the build.
		if (parameters.Length >= 4)
		{
			GalaxyPosition positionTarget = GalaxyPosition.Zero;


			if (parameters[0] is GalaxyPosition)
				positionTarget = (GalaxyPosition)parameters[0];

			bool discover = false;

			if (parameters[1] is bool)
				discover = (bool)parameters[1];

			bool isAdjacent = false;

			if (parameters[2] is bool)
				isAdjacent = (bool)parameters[2];

			bool isFixedTargetPosition = false;

			if (parameters[3] is bool)
				isFixedTargetPosition = (bool)parameters[3];


			return new EntityActionContext_ObliteratorProjectileMovement(positionTarget, discover, isAdjacent, isFixedTargetPosition);
		}

		Game.LogWarning("The given parameters did not allow the function to build the requested context.");
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// This only logs; the definition stays loaded with the invalid duration.
		if (this.DurationInSeconds <= 0.0f)
		{
			Data.LogError("Invalid DurationInSeconds for {0}. Must be > 0", new object[] { Name });
		}
	}
}
