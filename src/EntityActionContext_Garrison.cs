using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Targets a garrison, which may be a fleet.
/// </summary>
public class EntityActionContext_Garrison : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public Garrison Garrison
	{
		get
		{
			return this.IGameEntity as Garrison;
		}
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_Garrison()
	{
	}


	public EntityActionContext_Garrison(Garrison garrison) : base(garrison)
	{
	}


	public GameNode GetGameNode()
	{
		// A garrison with no valid position has no node, and callers get null.
		if (this.Garrison.NodePosition == NodePosition.Invalid)
		{
			return null;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		return positioningService.GetGameNode(this.Garrison.NodePosition);
	}


	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}

		// In case of a dead fleet or a defaulted fleet we want to abort execution.
		Fleet fleet = this.Garrison as Fleet;

		if (fleet != null)
		{
			// A destroyed fleet, or one without an empire, fails Load so the action is dropped.
			if (fleet.IsDestroyed || fleet.Empire == null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Compares two Garrisons (or subclasses) for battle priority.
	/// </summary>
	/// <param name="other">The other fleet to compare against.</param>
	/// <returns>
	/// Returns -1 if this garrison would be battling before the other one (has priority), 0 if they are at the same
	/// priority level and 1 if 'other' would be battling before this one (has priority).
	/// </returns>
	public int CompareForBattleTo(EntityActionContext_Garrison other)
	{
		// Sort order: fleets before other garrisons. Among fleets, manual fleets before automated
		// ones, then detached before system-attached, then higher military power first.
		Fleet fleet = this.Garrison as Fleet;

		if (fleet == null)
		{
			// This is not a fleet, thus has a very low priority
			return 1;
		}

		Fleet otherFleet = other.Garrison as Fleet;

		if (otherFleet == null)
		{
			// Other is not a fleet: us first
			return -1;
		}

		// Firstly compare the automatic
		bool isAutomated = fleet.IsAutomated;
		bool otherIsAutomated = otherFleet.IsAutomated;

		if (isAutomated != otherIsAutomated)
		{
			if (isAutomated)
			{
				// I am but not the other: he first
				return 1;
			}
			return -1;
		}

		// Seconly compare if the fleet is attached to the system
		bool isInSystem = fleet.IsAttachedToSystem;
		bool isOtherInSystem = otherFleet.IsAttachedToSystem;

		if (isInSystem != isOtherInSystem)
		{
			if (isInSystem)
			{
				// I am but not the other: he first
				return 1;
			}
			return -1;
		}

		// Lastly compare the 'fleet power'
		return otherFleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower).CompareTo(fleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower));
	}
}
