/*
 * Keeps one empire's side of its relation with another: the current state, the relation points, an
 * attitude with its annotations, and a list of abilities held by name. Abilities go in only when
 * no ability of the same name is held, so each name appears at most once, and outside code reads
 * them through a read-only view of that list. Saving writes the state's name and the points as
 * attributes and the abilities as elements; the two empires are not part of the saved data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// How one empire stands toward another: the state, the abilities the state grants and the
/// relation points. Saved with the state's name; LoadGame finds the empires again.
/// </summary>
public class DiplomaticRelation : ISerializable
{
	/// <summary>
	/// Backing list for DiplomaticAbilities; changed by AddAbility and RemoveAbility, and written
	/// and read by SerializeElements.
	/// </summary>
	private readonly List<DiplomaticAbility> diplomaticAbilities = new List<DiplomaticAbility>();

	public DiplomaticRelation(Empire ownerEmpire, Empire otherEmpire, DiplomaticRelationState state) : this()
	{
		this.OwnerEmpire = ownerEmpire;
		this.OtherEmpire = otherEmpire;
		this.State = state;
	}

	/// <summary>
	/// The read-only view is made once here; since it wraps the list, later additions and removals
	/// show through it.
	/// </summary>
	protected DiplomaticRelation()
	{
		this.DiplomaticAbilities = this.diplomaticAbilities.AsReadOnly();
		this.AttitudeAnnotations = new string[0];
	}

	public event EventHandler AttitudeChange;

	public Empire OwnerEmpire { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public int OtherEmpireIndex
	{
		get
		{
			// Gives -1 while no other empire is set, e.g. on a relation read from a save before
			// LoadGame has run.
			return (this.OtherEmpire != null) ? this.OtherEmpire.Index : -1;
		}
	}

	public DiplomaticRelationState State { get; set; }

	public ReadOnlyCollection<DiplomaticAbility> DiplomaticAbilities { get; private set; }

	public float RelationPoints { get; set; }

	/// <summary>
	/// Why the owner empire feels the way it does toward the other one (localization key suffixes).
	/// </summary>
	public string[] AttitudeAnnotations { get; private set; }

	public StaticString Attitude { get; private set; }

	public StaticString GetAttitudeLocalizationKeySuffix()
	{
		// An unset or empty attitude reads as "Neutral", so a localization key suffix is always
		// available.
		return StaticString.IsNullOrEmpty(this.Attitude) ? new StaticString("Neutral") : this.Attitude;
	}

	public void SetAttitude(StaticString attitude, string[] annotations)
	{
		this.Attitude = attitude;
		// Null annotations become an empty array so readers never get null; the event is raised
		// only after both values are set, so handlers see the new pair.
		this.AttitudeAnnotations = annotations ?? new string[0];
		if (this.AttitudeChange != null)
		{
			this.AttitudeChange(this, EventArgs.Empty);
		}
	}

	public Empire GetOtherEmpire()
	{
		return this.OtherEmpire;
	}

	public bool HasAbility(StaticString abilityName)
	{
		DiplomaticAbility diplomaticAbility;
		return this.TryFindDiplomaticAbility(abilityName, out diplomaticAbility);
	}

	public bool TryFindDiplomaticAbility(StaticString abilityName, out DiplomaticAbility diplomaticAbility)
	{
		// Linear search by name; the first match is returned, or null when none matches.
		diplomaticAbility = this.diplomaticAbilities.Find(ability => ability.Name == abilityName);
		return diplomaticAbility != null;
	}

	public bool AddAbility(DiplomaticAbility diplomaticAbility)
	{
		// A null ability or one whose name is already held is refused with false; the held ability
		// is not replaced.
		if (diplomaticAbility == null || this.HasAbility(diplomaticAbility.Name))
		{
			return false;
		}
		this.diplomaticAbilities.Add(diplomaticAbility);
		return true;
	}

	public DiplomaticAbility RemoveAbility(StaticString abilityName)
	{
		DiplomaticAbility diplomaticAbility;
		if (this.TryFindDiplomaticAbility(abilityName, out diplomaticAbility))
		{
			this.diplomaticAbilities.Remove(diplomaticAbility);
		}
		// Returns the removed ability, or null when no ability had that name.
		return diplomaticAbility;
	}

	public void LoadGame(Empire ownerEmpire, Empire otherEmpire)
	{
		this.OwnerEmpire = ownerEmpire;
		this.OtherEmpire = otherEmpire;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// When writing, this stores the state's name, or null with no state; when reading, the
		// returned value is the stored name.
		string stateName = serializer.SerializeAttribute<string>("State", (this.State != null) ? this.State.Name.ToString() : null);
		if (serializer.Mode == Serializer.SerializationMode.Read && stateName != null)
		{
			IDatabase<DiplomaticRelationState> states = Databases.GetDatabase<DiplomaticRelationState>(false);
			DiplomaticRelationState state;
			// A name missing from the state database, or no database at all, gives a new state
			// carrying only that name, so the relation still has a State after reading a name.
			this.State = (states != null && states.TryGetValue(stateName, out state)) ? state : new DiplomaticRelationState(stateName);
		}
		this.RelationPoints = serializer.SerializeAttribute<float>("RelationPoints", this.RelationPoints);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		serializer.SerializeElement<DiplomaticAbility>("DiplomaticAbilities", this.diplomaticAbilities, "DiplomaticAbility");
	}
}
