/*
 * Game entity that records which empires a traitor population is linked to. Empire objects are
 * held at runtime while their indexes are what gets serialized, together with the GUID and the
 * known flag. LoadGame rebuilds the empire list from the saved indexes and registers this object
 * with each empire's intelligence department. AddEmpire and RemoveEmpire keep both lists and those
 * registrations in step. Release unregisters from every linked empire and clears the runtime list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Serialization;

public class TraitorPopulation : ISerializable, IGameEntity
{
	private List<Empire> empires = new List<Empire>();

	private List<int> empireIndexes = new List<int>();

	/// <summary>
	/// Built once; the wrapper reads through to empires, so later additions and removals show up in
	/// it.
	/// </summary>
	private ReadOnlyCollection<Empire> readOnlyEmpires;

	public GameEntityGUID GUID { get; private set; }

	public ReadOnlyCollection<Empire> Empires
	{
		get
		{
			if (readOnlyEmpires == null)
			{
				readOnlyEmpires = empires.AsReadOnly();
			}
			return readOnlyEmpires;
		}
	}

	public bool IsKnown { get; set; }

	public ITraitorPopulationOwner Owner { get; private set; }

	public TraitorPopulation(GameEntityGUID guid)
	{
		GUID = guid;
	}

	/// <summary>
	/// Leaves GUID at its default until SerializeAttributes assigns it.
	/// </summary>
	public TraitorPopulation()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		GUID = serializer.SerializeAttribute("GUID", GUID);
		IsKnown = serializer.SerializeAttribute("IsKnown", IsKnown);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Only indexes are saved; Empire objects are restored from them in LoadGame.
		empireIndexes = serializer.SerializeElement("EmpireIndexes", empireIndexes);
	}

	public void BindOwner(ITraitorPopulationOwner owner)
	{
		Owner = owner;
	}

	public void LoadGame(ITraitorPopulationOwner owner, Game game)
	{
		Owner = owner;
		// Appends to empires without clearing it, so it expects the empty list that follows
		// deserialization.
		for (int i = 0; i < empireIndexes.Count; i++)
		{
			int empireIndex = empireIndexes[i];
			// Indexes must lie in 0 to EmpiresCount - 1 of the loaded game.
			Game.Assert(empireIndex >= 0 && empireIndex < game.EmpiresCount, "Invalid EmpireIndex");
			Empire item = game.Empires[empireIndex];
			empires.Add(item);
			DepartmentOfIntelligence agency = item.GetAgency<DepartmentOfIntelligence>();
			Game.AssertNotNull(agency);
			agency.AddTraitor(this);
		}
	}

	public void Release()
	{
		for (int i = 0; i < Empires.Count; i++)
		{
			DepartmentOfIntelligence agency = Empires[i].GetAgency<DepartmentOfIntelligence>();
			Game.AssertNotNull(agency);
			agency.RemoveTraitor(this);
		}
		empires.Clear();
		Owner = null;
	}

	public void AddEmpire(Empire empire)
	{
		empires.Add(empire);
		empireIndexes.Add(empire.Index);
		DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
		Game.AssertNotNull(agency);
		agency.AddTraitor(this);
	}

	public void RemoveEmpire(Empire empire)
	{
		empires.Remove(empire);
		// List.Remove drops only the first matching index, so an empire added twice still has one
		// entry left in each list.
		empireIndexes.Remove(empire.Index);
		DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
		Game.AssertNotNull(agency);
		agency.RemoveTraitor(this);
	}
}
