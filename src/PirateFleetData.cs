/*
 * Keeps one pirate fleet's saved state: its power level name, behaviour state and reinforcement
 * stock, plus links to the fleet, an origin lair and a retrofit lair. Only the GUIDs of those
 * entities are serialized. LoadGame, called after the entities exist, turns the GUIDs back into
 * references through the entity repository. LoadGame increments the origin lair's PirateFleetCount
 * and Release decrements it. The constructors and the OriginLair setter do not touch that count.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;

public class PirateFleetData : ISerializable
{
	public enum State
	{
		Roaming,
		Retrofitting,
		Attacking
	}

	private PirateLair retrofitPirateLair;

	private PirateLair originPirateLair;

	private GameEntityGUID retrofitLairGUID;

	private GameEntityGUID originLairGUID;

	private GameEntityGUID fleetGUID;

	public Fleet Fleet { get; private set; }

	public PirateLair OriginLair
	{
		get
		{
			return originPirateLair;
		}
		set
		{
			originPirateLair = value;
			// Assigning a lair keeps its GUID in step. A null lair stores GameEntityGUID.Zero.
			originLairGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public PirateLair RetrofitPirateLair
	{
		get
		{
			return retrofitPirateLair;
		}
		set
		{
			retrofitPirateLair = value;
			retrofitLairGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public StaticString PowerLevelName { get; set; }

	public State CurrentState { get; set; }

	public float ReinforcementsStock { get; private set; }

	public PirateFleetData(Fleet fleet, StaticString powerLevelName, float reinforcementsStock)
	{
		Fleet = fleet;
		fleetGUID = fleet.GUID;
		PowerLevelName = powerLevelName;
		ReinforcementsStock = reinforcementsStock;
		CurrentState = State.Roaming;
	}

	/// <summary>
	/// Leaves every reference unset; SerializeAttributes and then LoadGame fill them.
	/// </summary>
	public PirateFleetData()
	{
	}

	public void LoadGame(Game game)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		Fleet loadedFleet;
		// A fleet that cannot be found is only logged, so Fleet can end up null.
		if (!service.TryGetValue<Fleet>(fleetGUID, out loadedFleet))
		{
			Game.LogError("Could not retrieve entity #{0}", (object)fleetGUID);
		}
		Fleet = loadedFleet;
		if (retrofitLairGUID.IsValid)
		{
			PirateLair retrofitLair;
			if (!service.TryGetValue<PirateLair>(retrofitLairGUID, out retrofitLair))
			{
				Game.LogError("Could not retrieve entity #{0}", (object)retrofitLairGUID);
			}
			// The field is assigned directly, not through the property, so retrofitLairGUID keeps
			// its saved value even when the lookup fails.
			retrofitPirateLair = retrofitLair;
		}
		if (originLairGUID.IsValid)
		{
			PirateLair originLair;
			if (!service.TryGetValue<PirateLair>(originLairGUID, out originLair))
			{
				Game.LogWarning("Could not retrieve entity #{0}", (object)originLairGUID);
			}
			originPirateLair = originLair;
		}
		// Each loaded fleet counts itself against its origin lair once, which is the count that
		// Release later decrements.
		if (OriginLair != null)
		{
			OriginLair.PirateFleetCount++;
		}
	}

	public void Release()
	{
		Fleet = null;
		RetrofitPirateLair = null;
		// Clearing through the OriginLair setter also resets originLairGUID. A second Release then
		// finds no lair and does not decrement again.
		if (OriginLair != null)
		{
			OriginLair.PirateFleetCount--;
			OriginLair = null;
		}
	}

	/// <summary>
	/// The same calls write values on save and return the read value on load, so each field is
	/// reassigned from its result.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		fleetGUID = serializer.SerializeAttribute<GameEntityGUID>("FleetGUID", fleetGUID);
		retrofitLairGUID = serializer.SerializeAttribute<GameEntityGUID>("RetrofitLairGUID", retrofitLairGUID);
		originLairGUID = serializer.SerializeAttribute<GameEntityGUID>("OriginLairGUID", originLairGUID);
		PowerLevelName = serializer.SerializeAttribute<StaticString>("PowerLevelName", PowerLevelName);
		CurrentState = serializer.SerializeAttribute<State>("CurrentState", CurrentState);
		ReinforcementsStock = serializer.SerializeAttribute<float>("ReinforcementsStock", ReinforcementsStock);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
