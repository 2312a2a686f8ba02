/*
 * Groups the market tradables of one subcategory and keeps per-turn trade counts as properties of
 * its simulation object. The definition constructor adds the class and definition descriptors.
 * Tradables are kept in a list and also attached as simulation children; AddTradable,
 * RemoveTradable and Load keep both in step and refresh afterwards. After deserialization, Load
 * prunes tradables that fail to load and LoadGame passes the game to the ones left; EndTurn rolls
 * the counts over.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A market subcategory: holds its tradables as simulation children and counts what was bought and
/// sold in it.
/// </summary>
public class TradableSubCategory : SimulationObjectWrapper
{
	/// <summary>
	/// Name of the class descriptor looked up in the descriptor database when the simulation object
	/// is built.
	/// </summary>
	private static readonly StaticString ReadonlyClass = (StaticString)"ClassTradableSubCategory";
	/// <summary>
	/// Not readonly, because SerializeElements replaces the list.
	/// </summary>
	private List<Tradable> tradables = new List<Tradable>();
	private ReadOnlyCollection<Tradable> readOnlyTradables;

	public TradableSubCategory(TradableSubCategoryDefinition definition)
		: base(definition.Name)
	{
		// Must be set before BuildSimulationObject, which reads the definition's descriptors.
		this.Definition = definition;
		this.BuildSimulationObject();
	}

	// For serialization
	public TradableSubCategory()
	{
	}

	public TradableSubCategoryDefinition Definition { get; private set; }

	public StaticString Name
	{
		get
		{
			return (this.Definition != null) ? this.Definition.Name : null;
		}
	}

	public ReadOnlyCollection<Tradable> Tradables
	{
		get
		{
			// The wrapper is made once and reused. It is reset to null where the list is replaced
			// or disposed, so it does not go on wrapping a stale list.
			if (this.readOnlyTradables == null)
			{
				this.readOnlyTradables = this.tradables.AsReadOnly();
			}

			return this.readOnlyTradables;
		}
	}

	public int Count
	{
		get
		{
			return this.tradables.Count;
		}
	}

	public int QuantityBoughtThisTurn
	{
		get
		{
			// The counts live as float simulation properties; the int cast truncates toward zero,
			// so 2.7 reads as 2.
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantityBoughtThisTurn);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantityBoughtThisTurn, (float)value);
		}
	}

	public int QuantitySoldThisTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantitySoldThisTurn);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantitySoldThisTurn, (float)value);
		}
	}

	public int QuantityBoughtLastTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantityBoughtLastTurn);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantityBoughtLastTurn, (float)value);
		}
	}

	public int QuantitySoldLastTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantitySoldLastTurn);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantitySoldLastTurn, (float)value);
		}
	}

	public int TurnsSinceLastTimeBought
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeBought);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeBought, (float)value);
		}
	}

	public int TurnsSinceLastTimeSold
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeSold);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeSold, (float)value);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Definition = (TradableSubCategoryDefinition)serializer.SerializeElement<DatabaseElementSerializer<TradableSubCategoryDefinition>>("TradableSubCategoryDefinitionReference", new DatabaseElementSerializer<TradableSubCategoryDefinition>(this.Definition, Databases.GetDatabase<TradableSubCategoryDefinition>(false)));
		this.tradables = serializer.SerializeElement<Tradable>("Tradables", this.tradables, SerializationOption.Inline);
		// The cached read-only wrapper still refers to the old list, so it is dropped here.
		this.readOnlyTradables = null;
	}

	public Tradable GetTradableByUID(ulong uid)
	{
		for (int i = 0; i < this.tradables.Count; i++)
		{
			// Searches linearly by UID and returns the first match, or null when none matches.
			if (this.tradables[i].UID == uid)
			{
				return this.tradables[i];
			}
		}

		return null;
	}

	public void AddTradable(Tradable tradable)
	{
		this.tradables.Add(tradable);
		this.AddChild(tradable);
		this.Refresh(false);
	}

	/// <summary>
	/// False when the tradable is not in this subcategory; a removed tradable is disposed on request.
	/// </summary>
	public bool RemoveTradable(Tradable tradable, bool dispose)
	{
		// List membership decides the result; the simulation child is removed only for a tradable
		// that was listed.
		if (!this.tradables.Remove(tradable))
		{
			return false;
		}

		this.RemoveChild(tradable);
		if (dispose)
		{
			tradable.Dispose();
		}

		this.Refresh(false);
		return true;
	}

	public void Load(Game game)
	{
		// Walks backwards so that RemoveAt does not shift entries still to be visited. Tradables
		// whose Load fails are disposed and dropped; the rest are attached as simulation children
		// again.
		for (int i = this.tradables.Count - 1; i >= 0; i--)
		{
			if (!this.tradables[i].Load(game))
			{
				this.tradables[i].Dispose();
				this.tradables.RemoveAt(i);
				continue;
			}

			this.AddChild(this.tradables[i]);
		}

		this.Refresh(false);
	}

	public void LoadGame(Game game)
	{
		// Runs over whatever Load left in the list.
		for (int i = 0; i < this.tradables.Count; i++)
		{
			this.tradables[i].LoadGame(game);
		}
	}

	/// <summary>
	/// Tradables close their turn first; then this turn's counts become last turn's and the idle
	/// counters grow on turns with no purchase or sale.
	/// </summary>
	public void EndTurn(int turn)
	{
		for (int i = 0; i < this.tradables.Count; i++)
		{
			this.tradables[i].EndTurn(turn);
		}

		// Copied before the resets below, so last turn's figures hold this turn's totals.
		this.QuantityBoughtLastTurn = this.QuantityBoughtThisTurn;
		this.QuantitySoldLastTurn = this.QuantitySoldThisTurn;
		// Example: 3 bought and none sold this turn gives BoughtLastTurn 3 and BoughtThisTurn 0,
		// with TurnsSinceLastTimeBought unchanged. SoldLastTurn becomes 0 and
		// TurnsSinceLastTimeSold grows by 1.
		if (this.QuantityBoughtThisTurn > 0)
		{
			this.QuantityBoughtThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeBought++;
		}

		if (this.QuantitySoldThisTurn > 0)
		{
			this.QuantitySoldThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeSold++;
		}

		this.Refresh(false);
	}

	protected override void Dispose(bool disposing)
	{
		// Base disposal runs first; each owned tradable is then disposed and the list cleared.
		base.Dispose(disposing);
		if (disposing)
		{
			this.Definition = null;
			for (int i = 0; i < this.tradables.Count; i++)
			{
				this.tradables[i].Dispose();
			}

			this.tradables.Clear();
			this.readOnlyTradables = null;
		}
	}

	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		// Without the database or that descriptor, the class descriptor is skipped and only the
		// definition's descriptors are added.
		if (database != null && database.TryGetValue(TradableSubCategory.ReadonlyClass, out descriptor))
		{
			this.SimulationObject.AddDescriptor(descriptor);
		}

		if (this.Definition.Descriptors != null)
		{
			for (int i = 0; i < this.Definition.Descriptors.Length; i++)
			{
				this.SimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
			}
		}

		this.Refresh(false);
	}
}
