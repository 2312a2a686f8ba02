using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// One side of a war: its empires, the war exhaust it has piled up, the compensations it is owed
/// for what it lost, and the cooldown before it may force a truce again.
/// </summary>
public class WarGroup : IEnumerable<WarEmpire>, ISerializable
{
	/// <summary>
	/// War exhaust a side is compensated for each system taken from it.
	/// </summary>
	public const float WarExhaustCompensationPerSystem = 10f;

	private List<WarEmpire> warEmpires = new List<WarEmpire>();
	private ReadOnlyCollection<WarEmpire> readOnlyWarEmpires;
	private Dictionary<GameEntityGUID, float> compensationsPerEntity = new Dictionary<GameEntityGUID, float>();

	public WarGroup(WarInstance warInstance, WarGroup.Role groupRole)
	{
		this.WarInstance = warInstance;
		this.GroupRole = groupRole;
	}

	// For serialization
	public WarGroup()
	{
	}

	public enum Role
	{
		None,
		Attacker,
		Defender
	}

	public WarInstance WarInstance { get; private set; }

	public WarGroup.Role GroupRole { get; private set; }

	public float WarExhaust { get; set; }

	/// <summary>
	/// Turns left before this side may force a truce again.
	/// </summary>
	public int ForceTruceCooldown { get; set; }

	public void DecrementForceTruceCooldown()
	{
		if (this.ForceTruceCooldown > 0)
		{
			this.ForceTruceCooldown--;
		}
	}

	public bool ForceTruceCooldownReady
	{
		get
		{
			return this.ForceTruceCooldown <= 0;
		}
	}

	public ReadOnlyCollection<WarEmpire> WarEmpires
	{
		get
		{
			if (this.readOnlyWarEmpires == null)
			{
				this.readOnlyWarEmpires = this.warEmpires.AsReadOnly();
			}

			return this.readOnlyWarEmpires;
		}
	}

	public int EmpireCount
	{
		get
		{
			return this.warEmpires.Count;
		}
	}

	public WarEmpire AddEmpire(Empire empire)
	{
		WarEmpire warEmpire = new WarEmpire(empire, this.WarInstance, this);
		this.warEmpires.Add(warEmpire);
		return warEmpire;
	}

	public bool Contains(int empireIndex)
	{
		return this.GetWarEmpire(empireIndex) != null;
	}

	public bool Contains(Empire empire)
	{
		return empire != null && this.Contains(empire.Index);
	}

	public WarEmpire GetWarEmpire(int empireIndex)
	{
		for (int i = 0; i < this.warEmpires.Count; i++)
		{
			if (this.warEmpires[i].EmpireIndex == empireIndex)
			{
				return this.warEmpires[i];
			}
		}

		return null;
	}

	/// <summary>
	/// An empire joined the other side: every empire of this side takes it as an opponent.
	/// </summary>
	public void OnOpponentEmpireAdded(WarEmpire opponent)
	{
		for (int i = 0; i < this.warEmpires.Count; i++)
		{
			this.warEmpires[i].AddOpponent(opponent);
		}
	}

	public void RecordWarExhaustCompensation(GameEntityGUID entityGUID, float amount)
	{
		float current;
		this.compensationsPerEntity.TryGetValue(entityGUID, out current);
		this.compensationsPerEntity[entityGUID] = current + amount;
	}

	/// <summary>
	/// A system of this side was taken by the other: the side is owed compensation for it.
	/// </summary>
	public void RecordWarExhaustCompensation(IGameEntity lostEntity, Empire previousEmpire)
	{
		if (lostEntity == null || !this.Contains(previousEmpire))
		{
			return;
		}

		this.RecordWarExhaustCompensation(lostEntity.GUID, WarGroup.WarExhaustCompensationPerSystem);
	}

	public IEnumerable<KeyValuePair<GameEntityGUID, float>> EnumerateCompensationsPerEntity()
	{
		return this.compensationsPerEntity;
	}

	public float GetTotalWarExhaustCompensation()
	{
		float total = 0f;
		foreach (float amount in this.compensationsPerEntity.Values)
		{
			total += amount;
		}

		return total;
	}

	/// <summary>
	/// The initiator's forced truce was refused: its side waits as many turns as its empire says.
	/// </summary>
	public void SetForceTruceCooldown(WarEmpire initiator)
	{
		this.ForceTruceCooldown = (int)initiator.Empire.GetPropertyValue(SimulationProperties.Empire.ForceTruceCooldown);
	}

	public void LoadGame(Game game, WarInstance warInstance)
	{
		this.WarInstance = warInstance;
		for (int i = 0; i < this.warEmpires.Count; i++)
		{
			this.warEmpires[i].LoadGame(game, warInstance, this);
		}
	}

	public void Release()
	{
		for (int i = 0; i < this.warEmpires.Count; i++)
		{
			this.warEmpires[i].Release();
		}

		this.warEmpires.Clear();
		this.compensationsPerEntity.Clear();
		this.WarInstance = null;
	}

	public IEnumerator<WarEmpire> GetEnumerator()
	{
		return this.warEmpires.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GroupRole = serializer.SerializeAttribute<WarGroup.Role>("Role", this.GroupRole);
		this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
		this.ForceTruceCooldown = serializer.SerializeAttribute<int>("ForceTruceCooldown", this.ForceTruceCooldown);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.warEmpires = serializer.SerializeElement<WarEmpire>("WarEmpires", this.warEmpires);
		this.readOnlyWarEmpires = null;
		this.compensationsPerEntity = serializer.SerializeElement<GameEntityGUID, float>("CompensationsPerEntity", this.compensationsPerEntity);
	}
}
