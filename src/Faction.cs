/*
 * Describes a playable faction loaded as a datatable element: its affinity trait, its major and
 * minor starting populations, its traits, its bailiff definitions and a map from abstract ship
 * designs to its own. Queries walk the trait and population arrays by name, skipping null slots.
 * They also look up the major population's definition in the population database and check whether
 * a custom build is complete and within its trait-point budget. Text keys for display are built
 * from the faction name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A playable faction: its affinity, the populations it starts with and the traits it is made of.
/// </summary>
public class Faction : DatatableElement
{
	/// <summary>
	/// IsRandom is true only for a faction whose Name equals this value.
	/// </summary>
	public static readonly StaticString RandomFaction = new StaticString("FactionRandom");

	public static readonly StaticString BalancingFaction = new StaticString("FactionBalancing");

	public static readonly StaticString PirateFaction = new StaticString("FactionMinorPirates");

	/// <summary>
	/// A new faction starts with empty arrays and an empty dictionary, so the loops below need no
	/// null check on the arrays themselves until a setter replaces one.
	/// </summary>
	public Faction()
	{
		this.Traits = new FactionTrait[0];
		this.MinorPopulationAffinities = new Faction.StartingPopulation[0];
		this.BailiffDefinitions = new BailiffDefinition[0];
		this.AbstractToShipDesignDictionary = new Dictionary<StaticString, StaticString>();
	}

	public FactionAffinity Affinity { get; set; }

	public FactionTrait AffinityMapping { get; set; }

	public Faction.StartingPopulation MajorPopulationAffinity { get; set; }

	public Faction.StartingPopulation[] MinorPopulationAffinities { get; set; }

	public FactionTrait[] Traits { get; set; }

	public BailiffDefinition[] BailiffDefinitions { get; set; }

	/// <summary>
	/// The faction's own ship design for each abstract design a trait unlocks.
	/// </summary>
	public Dictionary<StaticString, StaticString> AbstractToShipDesignDictionary { get; private set; }

	public int Priority { get; set; }

	public bool IsCustom { get; set; }

	public bool IsHidden { get; set; }

	public bool IsStandard { get; set; }

	public bool IsRandom
	{
		get
		{
			return this.Name == Faction.RandomFaction;
		}
	}

	public string LocalizedName
	{
		get
		{
			// Builds a text key from the name, e.g. Name FactionMajorMezari gives
			// %FactionMajorMezariTitle; the description key below ends in Description instead.
			return "%" + this.Name + "Title";
		}
	}

	public string LocalizedDescription
	{
		get
		{
			return "%" + this.Name + "Description";
		}
	}

	public IEnumerable<FactionTrait> EnumerableTraits()
	{
		// Skips null slots; being an iterator, it reads Traits only as the caller advances.
		for (int index = 0; index < this.Traits.Length; index++)
		{
			if (this.Traits[index] != null)
			{
				yield return this.Traits[index];
			}
		}
	}

	public bool HasTrait(StaticString traitName)
	{
		// Linear scan by name over the non-null traits; false for an empty or all-null trait
		// array.
		foreach (FactionTrait trait in this.EnumerableTraits())
		{
			if (trait.Name == traitName)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsOneOfStartingPopulation(StaticString affinity)
	{
		// The major population is checked first, then each minor one; null entries are skipped and
		// the first match returns true.
		if (this.MajorPopulationAffinity != null && this.MajorPopulationAffinity.Affinity == affinity)
		{
			return true;
		}
		for (int index = 0; index < this.MinorPopulationAffinities.Length; index++)
		{
			if (this.MinorPopulationAffinities[index] != null && this.MinorPopulationAffinities[index].Affinity == affinity)
			{
				return true;
			}
		}
		return false;
	}

	public PopulationDefinition FindMajorPopulation()
	{
		// Returns null when there is no major population, when the population database is
		// unavailable, or when it has no entry for the affinity.
		if (this.MajorPopulationAffinity == null)
		{
			return null;
		}
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
		PopulationDefinition definition;
		return (database != null && database.TryGetValue(this.MajorPopulationAffinity.Affinity, out definition)) ? definition : null;
	}

	/// <summary>
	/// A custom faction is valid once it has an affinity, a major population and spends no more
	/// trait points than it has (the total cost is at most zero).
	/// </summary>
	public bool IsFullyValidCustomFaction(bool checkCost)
	{
		if (this.Affinity == null || this.MajorPopulationAffinity == null)
		{
			return false;
		}
		// Without the cost check, an affinity and a major population are enough.
		if (!checkCost)
		{
			return true;
		}
		// Null traits are skipped by EnumerableTraits. E.g. costs 2, -1 and -1 sum to 0 and pass;
		// costs 2 and -1 sum to 1 and fail; no traits sum to 0 and pass.
		float cost = 0f;
		foreach (FactionTrait trait in this.EnumerableTraits())
		{
			cost += trait.Cost;
		}
		return cost <= 0f;
	}

	/// <summary>
	/// A population the faction starts with: its affinity and how many.
	/// </summary>
	public class StartingPopulation
	{
		public StaticString Affinity { get; set; }

		public int Count { get; set; }
	}

	public static class Names
	{
		public static readonly StaticString Mezari = new StaticString("FactionMajorMezari");

		public static readonly StaticString Sheredyn = new StaticString("FactionMajorSheredyn");

		public static readonly StaticString UnitedEmpire = new StaticString("FactionMajorUnitedEmpire");

		/// <summary>
		/// Names in all capitals, unlike the three mixed-case names above.
		/// </summary>
		public static readonly StaticString CraversToUpper = new StaticString("FACTIONMAJORCRAVERS");

		public static readonly StaticString EyderToUpper = new StaticString("FACTIONMAJOREYDER");

		public static readonly StaticString HisshosToUpper = new StaticString("FACTIONMAJORHISSHOS");

		public static readonly StaticString HoratioToUpper = new StaticString("FACTIONMAJORHORATIO");

		public static readonly StaticString MavrosToUpper = new StaticString("FACTIONMAJORMAVROS");

		public static readonly StaticString MezariToUpper = new StaticString("FACTIONMAJORMEZARI");

		public static readonly StaticString SheredynToUpper = new StaticString("FACTIONMAJORSHEREDYN");

		public static readonly StaticString SistersOfMercyToUpper = new StaticString("FACTIONMAJORSISTERSOFMERCY");

		public static readonly StaticString SophonsToUpper = new StaticString("FACTIONMAJORSOPHONS");

		public static readonly StaticString TimeLordsToUpper = new StaticString("FACTIONMAJORTIMELORDS");

		public static readonly StaticString UnfallenToUpper = new StaticString("FACTIONMAJORUNFALLEN");

		public static readonly StaticString UnitedEmpireToUpper = new StaticString("FACTIONMAJORUNITEDEMPIRE");

		public static readonly StaticString VampirilisToUpper = new StaticString("FACTIONMAJORVAMPIRILIS");

		public static readonly StaticString VaultersToUpper = new StaticString("FACTIONMAJORVAULTERS");

		public static readonly StaticString VenetiansToUpper = new StaticString("FACTIONMAJORVENETIANS");
	}
}
