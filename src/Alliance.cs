/*
 * Keeps member empires in an ordered list with a size cap, and raises OnEmpireCollectionChange for
 * each add or remove and OnRename only when the user-set name actually changes. AddEmpire refuses
 * null, a current member or a full alliance by returning null, and RemoveEmpire returns false for
 * a non-member. LocalizedName prefers the user name and falls back to the default name. Saving
 * writes the GUID, names and cap as attributes, then the members as elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// Empires allied together, in the order they joined. Players may rename the alliance.
/// </summary>
public class Alliance : IGameEntity, IEnumerable<AllianceEmpire>, ISerializable
{
	/// <summary>
	/// The cap every new alliance starts with; MaxEmpireCount can be changed afterwards and is
	/// saved with the alliance.
	/// </summary>
	public const int DefaultMaxEmpireCount = 4;

	private readonly List<AllianceEmpire> allianceEmpires = new List<AllianceEmpire>();

	private string userLocalizedName;

	// For the serializer, which reads the GUID.
	private Alliance()
		: this(GameEntityGUID.Zero, null)
	{
	}

	public Alliance(GameEntityGUID guid, string defaultLocalizedName)
	{
		this.GUID = guid;
		// Null becomes empty, so a new alliance without a user name shows an empty string rather
		// than null.
		this.DefaultLocalizedName = defaultLocalizedName ?? string.Empty;
		this.MaxEmpireCount = Alliance.DefaultMaxEmpireCount;
	}

	public event CollectionChangeEventHandler OnEmpireCollectionChange;

	public event EventHandler OnRename;

	public GameEntityGUID GUID { get; private set; }

	public string DefaultLocalizedName { get; private set; }

	public int MaxEmpireCount { get; set; }

	public int EmpireCount
	{
		get
		{
			return this.allianceEmpires.Count;
		}
	}

	/// <summary>
	/// Each read gives a new enumerator over the live list, so adding or removing a member during
	/// enumeration makes its next move throw.
	/// </summary>
	public IEnumerator<AllianceEmpire> AllianceEmpires
	{
		get
		{
			return this.allianceEmpires.GetEnumerator();
		}
	}

	/// <summary>
	/// The members' GUIDs, in the order they joined.
	/// </summary>
	public ulong[] AllianceEmpiresGuids
	{
		get
		{
			ulong[] guids = new ulong[this.allianceEmpires.Count];
			for (int index = 0; index < guids.Length; index++)
			{
				// Index follows allianceEmpires, so index 0 holds the earliest member still in the
				// alliance.
				guids[index] = (ulong)this.allianceEmpires[index].Empire.GUID;
			}
			return guids;
		}
	}

	public string UserLocalizedName
	{
		get
		{
			return this.userLocalizedName;
		}
		set
		{
			// Setting the same name again, including null over null, raises no OnRename.
			if (this.userLocalizedName == value)
			{
				return;
			}
			this.userLocalizedName = value;
			if (this.OnRename != null)
			{
				this.OnRename(this, EventArgs.Empty);
			}
		}
	}

	public string LocalizedName
	{
		get
		{
			// An empty user name counts as unset: "" shows DefaultLocalizedName.
			return string.IsNullOrEmpty(this.userLocalizedName) ? this.DefaultLocalizedName : this.userLocalizedName;
		}
	}

	public bool Contains(Empire empire)
	{
		return this.GetAllianceEmpire(empire) != null;
	}

	public AllianceEmpire GetAllianceEmpire(Empire empire)
	{
		// Null when no member holds this empire.
		return this.allianceEmpires.Find(allianceEmpire => allianceEmpire.Empire == empire);
	}

	public AllianceEmpire AddEmpire(Empire empire)
	{
		// The member joins at turn 0.
		return this.AddEmpire(empire, 0);
	}

	// The new member, or null when the empire is already in or the alliance is full.
	public AllianceEmpire AddEmpire(Empire empire, int joinTurn)
	{
		// With MaxEmpireCount 4 and four members, a fifth empire gets null and no event is raised.
		if (empire == null || this.Contains(empire) || this.allianceEmpires.Count >= this.MaxEmpireCount)
		{
			return null;
		}
		AllianceEmpire allianceEmpire = new AllianceEmpire(empire, joinTurn);
		this.allianceEmpires.Add(allianceEmpire);
		// Raised after the list changed, so handlers already see the new member in EmpireCount.
		this.NotifyEmpireCollectionChange(CollectionChangeAction.Add, allianceEmpire);
		return allianceEmpire;
	}

	public bool RemoveEmpire(Empire empire)
	{
		AllianceEmpire allianceEmpire = this.GetAllianceEmpire(empire);
		if (allianceEmpire == null)
		{
			return false;
		}
		this.allianceEmpires.Remove(allianceEmpire);
		// Raised after removal, so handlers no longer find the empire through Contains.
		this.NotifyEmpireCollectionChange(CollectionChangeAction.Remove, allianceEmpire);
		return true;
	}

	// The alliance's GUID, names and size, and its members in the order they joined.
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each result is assigned back to its member, so whatever the serializer returns replaces
		// the current value.
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.DefaultLocalizedName = serializer.SerializeAttribute<string>("DefaultLocalizedName", this.DefaultLocalizedName);
		this.userLocalizedName = serializer.SerializeAttribute<string>("UserLocalizedName", this.userLocalizedName);
		this.MaxEmpireCount = serializer.SerializeAttribute<int>("MaxEmpireCount", this.MaxEmpireCount);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The list itself is handed over, in join order.
		serializer.SerializeElement<AllianceEmpire>("AllianceEmpires", this.allianceEmpires, "AllianceEmpire");
	}

	public IEnumerator<AllianceEmpire> GetEnumerator()
	{
		return this.allianceEmpires.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	private void NotifyEmpireCollectionChange(CollectionChangeAction action, AllianceEmpire allianceEmpire)
	{
		// With no handler attached no event arguments are built.
		if (this.OnEmpireCollectionChange != null)
		{
			this.OnEmpireCollectionChange(this, new CollectionChangeEventArgs(action, allianceEmpire));
		}
	}
}
