/*
 * Runs the marketplace as a game service. LoadGame builds one category per tradable category
 * definition, and tradables are then found, priced, allocated and collected through those
 * categories. At the server end of a turn, orders are posted to restock missing resources and to
 * update dust inflation, while ClientEndTurn ages categories, advertisements and events and clears
 * the turn's transaction log. Prices add an abstract rate to an owner rate that is clamped to its
 * bounds and that the owner never pays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The marketplace: its tradable categories from the game's data, the taxes, the transactions of the
/// turn, the advertisements and the marketplace events.
/// </summary>
public class TradingManager : GameAncillary, ITradingManagementService
{
	/// <summary>
	/// Bounds of the owner tax rate: OwnerTaxRate is clamped into [0, 0.5], so 0.7 becomes 0.5 and
	/// -0.1 becomes 0.
	/// </summary>
	private const float DefaultMinimumOwnerTaxRate = 0f;

	private const float DefaultMaximumOwnerTaxRate = 0.5f;

	// A tradable resource's definition is named after its resource with this prefix.
	private const string TradableResourcePrefix = "TradableResource";

	/// <summary>
	/// One entry per category definition, rebuilt on LoadGame; every lookup below scans it in
	/// order.
	/// </summary>
	private readonly List<TradableCategory> tradableCategories = new List<TradableCategory>();

	/// <summary>
	/// Transactions of the current turn only; ClientEndTurn clears it.
	/// </summary>
	private readonly List<TradableTransaction> tradableTransactions = new List<TradableTransaction>();

	/// <summary>
	/// Advertisements with turns left; ClientEndTurn removes each one when its lifetime reaches
	/// zero.
	/// </summary>
	private readonly List<MarketplaceAdvertisement> activeAdvertisements = new List<MarketplaceAdvertisement>();

	/// <summary>
	/// Events whose effects are applied to SimulationObject until their turns run out.
	/// </summary>
	private readonly List<MarketplaceEvent> activeEvents = new List<MarketplaceEvent>();

	private Empire owner;

	private float ownerTaxRate;

	/// <summary>
	/// Next UID to hand out; it starts at 1, so the first UID issued is 1.
	/// </summary>
	private ulong nextUID = 1;

	public event EventHandler<EventArgs> TaxValueChanged;

	public event EventHandler<EventArgs> OwnerChanged;

	public event EventHandler<TradableCategoryUpdatedEventArgs> TradableCategoryUpdated;

	public event Action<MarketplaceAdvertisement, bool> ActiveAdvertisementsChanged;

	public SimulationObject SimulationObject { get; private set; }

	public Empire Owner
	{
		get
		{
			return this.owner;
		}
		set
		{
			// Only a real change raises OwnerChanged; setting the same owner is silent.
			if (this.owner != value)
			{
				this.owner = value;
				if (this.OwnerChanged != null)
				{
					this.OwnerChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public NodePosition Location { get; private set; }

	public float OwnerTaxRate
	{
		get
		{
			return this.ownerTaxRate;
		}
		set
		{
			// Clamp first, then compare, so a value that clamps to the current rate raises no
			// event; at 0.5, setting 0.8 does nothing.
			float taxRate = Math.Max(this.MinimumOwnerTaxRate, Math.Min(this.MaximumOwnerTaxRate, value));
			if (this.ownerTaxRate != taxRate)
			{
				this.ownerTaxRate = taxRate;
				if (this.TaxValueChanged != null)
				{
					this.TaxValueChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public float AbstractTaxRate { get; private set; }

	public IEnumerable<TradableCategory> TradableCategories
	{
		get
		{
			return this.tradableCategories;
		}
	}

	public IEnumerable<TradableTransaction> TradableTransactions
	{
		get
		{
			return this.tradableTransactions;
		}
	}

	public IEnumerable<MarketplaceAdvertisement> ActiveAdvertisements
	{
		get
		{
			return this.activeAdvertisements;
		}
	}

	public int ActiveAdvertisementsCount
	{
		get
		{
			return this.activeAdvertisements.Count;
		}
	}

	public float BaseHeroSpawnCooldown { get; private set; }

	public float HeroSpawnCooldown { get; set; }

	public float NetHeroSpawnCooldown
	{
		get
		{
			// Base minus HeroSpawnCooldown, floored at zero; with a base of 10, a cooldown of 4
			// gives 6 and 12 gives 0.
			return Math.Max(0f, this.BaseHeroSpawnCooldown - this.HeroSpawnCooldown);
		}
	}

	public float BaseShipSpawnCooldown { get; private set; }

	public float ShipSpawnCooldown { get; set; }

	public float NetShipSpawnCooldown
	{
		get
		{
			return Math.Max(0f, this.BaseShipSpawnCooldown - this.ShipSpawnCooldown);
		}
	}

	public float MinimumOwnerTaxRate
	{
		get
		{
			return DefaultMinimumOwnerTaxRate;
		}
	}

	public float MaximumOwnerTaxRate
	{
		get
		{
			return DefaultMaximumOwnerTaxRate;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITradingManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<ITradingManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		// A new simulation object replaces any earlier one; marketplace events apply and remove
		// their effects on it.
		this.SimulationObject = new SimulationObject("Marketplace");
		// Categories are rebuilt from the database; without the database the marketplace stays
		// empty.
		this.tradableCategories.Clear();
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		if (database != null)
		{
			foreach (TradableCategoryDefinition definition in database.GetValues())
			{
				TradableCategory tradableCategory = new TradableCategory(definition);
				tradableCategory.Load(game);
				tradableCategory.LoadGame(game);
				this.tradableCategories.Add(tradableCategory);
			}
		}
	}

	// Ships are sold into the marketplace's ship category, when it has one whose prerequisites the empire meets.
	public bool CanSellShips(Empire empire, List<FailureInfo> failureInfos = null)
	{
		TradableCategory shipCategory;
		// No empire or no ship category means ships cannot be sold, and failureInfos is left
		// untouched.
		if (empire == null || !this.TryGetTradableCategory(TradableShipDefinition.ReadOnlyTradableCategoryDefinitionName, out shipCategory))
		{
			return false;
		}
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(empire.SimulationObject);
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
		return PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, shipCategory.Definition, shipCategory.Definition, failureInfos);
	}

	public ulong GenerateUID()
	{
		// Post-increment returns the current value, then advances it, so the first calls give 1,
		// 2, 3.
		return this.nextUID++;
	}

	public ulong[] GenerateUID(int count)
	{
		// A batch of consecutive UIDs: with the counter at 5, a count of 3 returns 5, 6, 7 and
		// leaves the counter at 8. A negative count throws when the array is created.
		ulong[] uids = new ulong[count];
		for (int index = 0; index < count; index++)
		{
			uids[index] = this.GenerateUID();
		}
		return uids;
	}

	public void ClientBeginTurn()
	{
	}

	// Each tradable resource missing from the marketplace is put back on it with its starting quantity.
	public void ServerEndTurn(PlayerController serverPlayerController)
	{
		IDatabase<TradableDefinition> database = Databases.GetDatabase<TradableDefinition>(false);
		if (database == null)
		{
			return;
		}
		foreach (TradableDefinition definition in database.GetValues())
		{
			Tradable tradable;
			// Only resource tradables are restocked, and a resource already listed in any category
			// is skipped.
			if (definition is TradableResourceDefinition && !this.TryGetTradableByDefinitionName(definition.Name, out tradable))
			{
				OrderPutResourceOnMarket order = new OrderPutResourceOnMarket(-1);
				// The resource name is the definition name minus the prefix, and Substring throws
				// for a name shorter than the prefix.
				order.ResourceName = definition.Name.ToString().Substring(TradingManager.TradableResourcePrefix.Length);
				serverPlayerController.PostOrder(order);
			}
		}
	}

	// The dust inflation follows the dust the major empires made this turn.
	public void ServerTurnEnded(PlayerController serverPlayerController)
	{
		serverPlayerController.PostOrder(new OrderUpdateDustInflation());
	}

	// Closes the turn of the marketplace on each client: categories, advertisements and events age by one turn.
	public void ClientEndTurn()
	{
		int turn = (this.Game != null) ? this.Game.Turn : 0;
		foreach (TradableCategory tradableCategory in this.tradableCategories)
		{
			// Every category ends its turn and listeners are told it changed, whether or not
			// anything did.
			tradableCategory.EndTurn(turn);
			if (this.TradableCategoryUpdated != null)
			{
				this.TradableCategoryUpdated(this, new TradableCategoryUpdatedEventArgs(tradableCategory));
			}
		}
		// Walked backwards so RemoveAt does not shift entries still to visit; an advertisement
		// with 1 turn left drops to 0 and is removed with a false notice.
		for (int index = this.activeAdvertisements.Count - 1; index >= 0; index--)
		{
			MarketplaceAdvertisement advertisement = this.activeAdvertisements[index];
			advertisement.RemainingLifetime--;
			if (advertisement.RemainingLifetime <= 0)
			{
				this.activeAdvertisements.RemoveAt(index);
				if (this.ActiveAdvertisementsChanged != null)
				{
					this.ActiveAdvertisementsChanged(advertisement, false);
				}
			}
		}
		for (int index = this.activeEvents.Count - 1; index >= 0; index--)
		{
			MarketplaceEvent marketplaceEvent = this.activeEvents[index];
			marketplaceEvent.RemainingTurns--;
			if (marketplaceEvent.RemainingTurns <= 0)
			{
				// Effects come off the marketplace object before the event is released and
				// dropped.
				marketplaceEvent.RemoveEffects(this.SimulationObject);
				marketplaceEvent.Release();
				this.activeEvents.RemoveAt(index);
			}
		}
		this.tradableTransactions.Clear();
	}

	public MarketplaceAdvertisement GetAdvertisement(int index)
	{
		return (index >= 0 && index < this.activeAdvertisements.Count) ? this.activeAdvertisements[index] : null;
	}

	public void PostAdvertisement(MarketplaceAdvertisement advertisement)
	{
		this.activeAdvertisements.Add(advertisement);
		if (this.ActiveAdvertisementsChanged != null)
		{
			this.ActiveAdvertisementsChanged(advertisement, true);
		}
		// A notification needs the advertisement to ask for one and an event service to exist.
		if (advertisement.HasNotification)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventMarketplaceAdvertisementPosted(advertisement));
			}
		}
	}

	public void GetEventsFeedback(List<KeyValuePair<StaticString, StaticString>> affectedElements)
	{
		foreach (MarketplaceEvent marketplaceEvent in this.activeEvents)
		{
			affectedElements.Add(new KeyValuePair<StaticString, StaticString>(marketplaceEvent.Name, marketplaceEvent.Target));
		}
	}

	public bool IsEventActive(StaticString eventDefinitionName)
	{
		return this.activeEvents.Exists((MarketplaceEvent marketplaceEvent) => marketplaceEvent.Name == eventDefinitionName);
	}

	public float GetTaxRateChangeCost(float newTaxRate, Empire empire)
	{
		// The cost is the distance between the rates, so moving from 0.1 to 0.3 costs 0.2.
		return Math.Abs(newTaxRate - this.OwnerTaxRate);
	}

	public bool TryCollectTradable(Tradable tradable)
	{
		if (tradable == null)
		{
			return false;
		}
		TradableCategory tradableCategory;
		// The tradable goes to the category named by its own category definition if that category
		// accepts it, and AddTradable's result is returned.
		if (this.TryGetTradableCategory(tradable.Category.Name, out tradableCategory) && tradableCategory.CanAddTradable(tradable))
		{
			return tradableCategory.AddTradable(tradable);
		}
		return false;
	}

	// The buyer pays the taxes on top of the value; the seller gets the value less the taxes.
	public float GetTradablePrice(TradableTransactionType transactionType, StaticString resourceName, Empire empire, float value)
	{
		// Owner tax applies only to other empires. With an abstract rate of 0.1 and an owner rate
		// of 0.2, a non-owner buying a value of 100 pays 130 and selling gets 70, while the owner
		// pays 110 or gets 90.
		float taxRate = this.AbstractTaxRate + ((empire == this.Owner) ? 0f : this.OwnerTaxRate);
		if (transactionType == TradableTransactionType.Sellout)
		{
			// The factor is floored at zero, so a combined rate above 1 gives a price of 0, never
			// a negative one.
			return value * Math.Max(0f, 1f - taxRate);
		}
		return value * (1f + taxRate);
	}

	public float GetTradablePriceShareForOwner(TradableTransactionType transactionType, Empire empire, float value)
	{
		// With no owner, or when the owner trades, the share is zero; otherwise 100 at 0.2 gives
		// 20, for buying and selling alike.
		if (this.Owner == null || empire == this.Owner)
		{
			return 0f;
		}
		return value * this.OwnerTaxRate;
	}

	public float GetTradableResourceValue(TradableTransactionType transactionType, StaticString resourceName, int quantity)
	{
		// Zero when the resource has no tradable definition or nothing of it is listed; otherwise
		// the tradable prices the quantity for the transaction type.
		TradableResourceDefinition definition = TradableResourceDefinition.GetTradableDefinition(resourceName);
		Tradable tradable;
		if (definition != null && this.TryGetTradableByDefinitionName(definition.Name, out tradable))
		{
			return tradable.GetValue(transactionType, quantity);
		}
		return 0f;
	}

	// A ship is worth the base value its role's tradable definition gives it.
	public float GetTradableShipValue(Ship ship)
	{
		// Any missing link from ship to design to role gives no definition and a value of zero.
		TradableShipDefinition definition = (ship != null && ship.ShipDesign != null && ship.ShipDesign.Role != null) ? TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role) : null;
		return (definition != null) ? definition.GetTradableBaseValue(ship) : 0f;
	}

	public float GetTradableShipsValue(List<Ship> ship)
	{
		float value = 0f;
		foreach (Ship item in ship)
		{
			value += this.GetTradableShipValue(item);
		}
		return value;
	}

	// A hero is worth the base value its class's tradable definition gives it.
	public float GetTradableHeroValue(Hero hero)
	{
		// A null hero, or a hero definition with no tradable definition, is worth zero.
		TradableHeroDefinition definition = (hero != null) ? TradableHeroDefinition.GetTradableDefinition(hero.Definition) : null;
		return (definition != null) ? definition.GetTradableBaseValue(hero) : 0f;
	}

	public float GetTradableHeroValue(HeroDefinition heroDefinition)
	{
		TradableHeroDefinition definition = (heroDefinition != null) ? TradableHeroDefinition.GetTradableDefinition(heroDefinition) : null;
		return (definition != null) ? definition.GetTradableBaseValue(heroDefinition) : 0f;
	}

	public bool TryConsumeAndAllocateTradable(ulong uid, int quantity, Empire empire, GameEntityGUID generatedGUID, NodePosition nodePosition)
	{
		Tradable tradable;
		// Fails with no change when the UID is unknown or the stock is short; asking for 3 of 2
		// fails.
		if (!this.TryGetTradableByUID(uid, out tradable) || tradable.Quantity < quantity)
		{
			return false;
		}
		// The quantity is sampled before allocation to tell whether TryAllocateTo already took the
		// stock.
		int quantityBefore = tradable.Quantity;
		if (!tradable.TryAllocateTo(empire, quantity, generatedGUID, nodePosition))
		{
			return false;
		}
		// A resource takes the quantity off its own stock when it is allocated.
		if (tradable.Quantity == quantityBefore)
		{
			// With 5 in stock and 2 bought, the quantity is still 5 after allocation, so it drops
			// to 3 here.
			tradable.AddQuantity(-quantity);
		}
		// An emptied tradable leaves the market only when flagged for disposal; the first category
		// with the same definition that removes it ends the search.
		if (tradable.Quantity <= 0 && tradable.DisposeWhenBought)
		{
			foreach (TradableCategory tradableCategory in this.tradableCategories)
			{
				if (tradableCategory.Definition == tradable.Category && tradableCategory.RemoveTradable(tradable))
				{
					break;
				}
			}
		}
		return true;
	}

	public bool TryGetTradableByUID(ulong tradableUID, out Tradable tradable)
	{
		foreach (TradableCategory tradableCategory in this.tradableCategories)
		{
			tradable = tradableCategory.GetTradableByUID(tradableUID);
			if (tradable != null)
			{
				return true;
			}
		}
		tradable = null;
		return false;
	}

	public bool TryGetTradableByDefinitionName(StaticString tradableDefinitionName, out Tradable tradable)
	{
		foreach (TradableCategory tradableCategory in this.tradableCategories)
		{
			foreach (Tradable item in tradableCategory.Tradables)
			{
				// The first match by definition name wins, in category order; tradables without a
				// definition are skipped.
				if (item.Definition != null && item.Definition.Name == tradableDefinitionName)
				{
					tradable = item;
					return true;
				}
			}
		}
		tradable = null;
		return false;
	}

	public bool TryGetTradableCategory(StaticString name, out TradableCategory category)
	{
		category = this.tradableCategories.Find((TradableCategory item) => item.Definition.Name == name);
		return category != null;
	}

	public bool TryGetTradableSubCategory(StaticString name, out TradableSubCategory subCategory)
	{
		foreach (TradableCategory tradableCategory in this.tradableCategories)
		{
			subCategory = tradableCategory.GetTradableSubCategory(name);
			if (subCategory != null)
			{
				return true;
			}
		}
		subCategory = null;
		return false;
	}

	public IEnumerable<Tradable> GetTradablesByCategory(StaticString category)
	{
		TradableCategory tradableCategory;
		if (this.TryGetTradableCategory(category, out tradableCategory))
		{
			return tradableCategory.Tradables;
		}
		// An empty array rather than null, so callers can enumerate the result directly.
		return new Tradable[0];
	}

	public IEnumerable<Tradable> GetTradablesBySubCategory(StaticString category)
	{
		TradableSubCategory tradableSubCategory;
		if (this.TryGetTradableSubCategory(category, out tradableSubCategory))
		{
			return tradableSubCategory.Tradables;
		}
		return new Tradable[0];
	}

	public void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, string tradableReferenceName, int quantity, float price, string currencyName)
	{
		int turn = (this.Game != null) ? this.Game.Turn : 0;
		// The empire must not be null, since its index is read; the strings are stored as
		// StaticStrings in the record.
		this.tradableTransactions.Add(new TradableTransaction(empire.Index, transactionType, tradableReferenceName, quantity, price, currencyName, turn));
	}

	public void NotifyColonizationChanged()
	{
	}

	public void StartMarketplaceEvent(MarketplaceEventDefinition eventDefinition, int turns)
	{
		// An event starts with an empty target and the given turn count, which ClientEndTurn
		// counts down.
		MarketplaceEvent marketplaceEvent = new MarketplaceEvent(eventDefinition.Name, turns, StaticString.Empty);
		// Only an event that loads is applied, listed and announced; otherwise nothing happens.
		if (marketplaceEvent.Load())
		{
			marketplaceEvent.ApplyEffects(this.SimulationObject);
			this.activeEvents.Add(marketplaceEvent);
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventMarketplaceEventStarted(marketplaceEvent));
			}
		}
	}
}
