/*
 * Service running a marketplace at one node position. An owner sets a tax rate with minimum and
 * maximum bounds, and tradables are grouped into categories and subcategories. It prices
 * resources, ships and heroes, posts advertisements, tracks hero and ship spawn cooldowns and
 * starts timed marketplace events. Turn work is split between client begin and end hooks and
 * server hooks that take the server player controller.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface ITradingManagementService : IService
{
	event EventHandler<EventArgs> TaxValueChanged;

	event EventHandler<EventArgs> OwnerChanged;

	event EventHandler<TradableCategoryUpdatedEventArgs> TradableCategoryUpdated;

	/// <summary>
	/// Unlike the other events, a plain Action taking the advertisement and a bool, not an
	/// EventHandler.
	/// </summary>
	event Action<MarketplaceAdvertisement, bool> ActiveAdvertisementsChanged;

	SimulationObject SimulationObject { get; }

	Empire Owner { get; set; }

	NodePosition Location { get; }

	float OwnerTaxRate { get; set; }

	float AbstractTaxRate { get; }

	IEnumerable<TradableCategory> TradableCategories { get; }

	IEnumerable<TradableTransaction> TradableTransactions { get; }

	IEnumerable<MarketplaceAdvertisement> ActiveAdvertisements { get; }

	int ActiveAdvertisementsCount { get; }

	float BaseHeroSpawnCooldown { get; }

	float HeroSpawnCooldown { get; set; }

	float NetHeroSpawnCooldown { get; }

	float BaseShipSpawnCooldown { get; }

	float ShipSpawnCooldown { get; set; }

	float NetShipSpawnCooldown { get; }

	float MinimumOwnerTaxRate { get; }

	float MaximumOwnerTaxRate { get; }

	/// <summary>
	/// failureInfos defaults to null, so callers wanting only the yes-or-no answer may omit it.
	/// </summary>
	bool CanSellShips(Empire empire, List<FailureInfo> failureInfos = null);

	ulong GenerateUID();

	/// <summary>
	/// Batch form of GenerateUID, returning count identifiers in one array.
	/// </summary>
	ulong[] GenerateUID(int count);

	void ClientBeginTurn();

	void ServerEndTurn(PlayerController serverPlayerController);

	void ServerTurnEnded(PlayerController serverPlayerController);
	
	void ClientEndTurn();

	MarketplaceAdvertisement GetAdvertisement(int index);

	void PostAdvertisement(MarketplaceAdvertisement advertisement);

	/// <summary>
	/// Fills the caller's list with pairs of StaticString names instead of returning a new one.
	/// </summary>
	void GetEventsFeedback(List<KeyValuePair<StaticString, StaticString>> affectedElements);

	bool IsEventActive(StaticString eventDefinitionName);

	float GetTaxRateChangeCost(float newTaxRate, Empire empire);

	bool TryCollectTradable(Tradable tradable);

	float GetTradablePrice(TradableTransactionType transactionType, StaticString resourceName, Empire empire, float value);

	float GetTradablePriceShareForOwner(TradableTransactionType transactionType, Empire empire, float value);

	float GetTradableResourceValue(TradableTransactionType transactionType, StaticString resourceName, int quantity);

	float GetTradableShipValue(Ship ship);

	float GetTradableShipsValue(List<Ship> ship);

	float GetTradableHeroValue(Hero hero);

	float GetTradableHeroValue(HeroDefinition heroDefinition);

	/// <summary>
	/// Takes the tradable's UID and a quantity for an empire, plus a GUID and a node position for
	/// what is generated. It reports success as a bool.
	/// </summary>
	bool TryConsumeAndAllocateTradable(ulong uid, int quantity, Empire empire, GameEntityGUID generatedGUID, NodePosition nodePosition);

	bool TryGetTradableByUID(ulong tradableUID, out Tradable tradable);

	bool TryGetTradableByDefinitionName(StaticString tradableDefinitionName, out Tradable tradable);
	 
	bool TryGetTradableCategory(StaticString name, out TradableCategory category);

	bool TryGetTradableSubCategory(StaticString name, out TradableSubCategory subCategory);

	IEnumerable<Tradable> GetTradablesByCategory(StaticString category);

	IEnumerable<Tradable> GetTradablesBySubCategory(StaticString category);

	void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, string tradableReferenceName, int quantity, float price, string currencyName);

	void NotifyColonizationChanged();

	void StartMarketplaceEvent(MarketplaceEventDefinition eventDefinition, int turns);
}
