/*
 * Holds the fixed key texts under which simulation values are named. They are static readonly
 * fields, grouped into nested static classes by the kind of object they belong to: empire, star
 * system, planet, ship, fleet, encounter, market and so on. Nothing here computes anything; each
 * field is set once from a string literal. Most fields are StaticString, which the literals
 * convert to implicitly. A few are plain strings whose literals carry {0} or {1} composite format
 * slots, so they must be filled in before they name a concrete key. Many texts repeat word for
 * word across groups, so the literal alone does not say which group a key came from.
 */
using Cyrotor;

/// <summary>
/// A holder only, with no instances and no methods. The one field declared directly on it and each
/// nested class have their own type initialisers, so reading Empire.CurrentTurn does not require
/// the outer CurrentTurn to be initialised first, and the reverse also holds. Editing a literal
/// changes the key every caller receives, while renaming a field changes only the source references
/// to it.
/// </summary>
public static class SimulationProperties
{
	/// <summary>
	/// Its text is identical to Empire.CurrentTurn, so either field yields the same key text. Which
	/// one a caller writes changes the source reference, not the key.
	/// </summary>
	public static readonly StaticString CurrentTurn = "CurrentTurn";

	/// <summary>
	/// Empire-level keys. Field initialisers run in textual order when the class is first touched,
	/// but none refers to another, so position inside the class carries no meaning. Most literals
	/// repeat the field name exactly, but several do not: EmpireLawsUpkeep,
	/// MaximumTurnsSinceSuperColonization, TroopTypeManpowerTotalWeight, the two TradingRouteIncome
	/// fields and MoneyBasedElectionActionsOnPolitics. When tracing where a key text is used,
	/// search by the literal rather than the field name.
	/// </summary>
	public static class Empire
	{
		/// <summary>
		/// Tradable.Lifetime carries this same text, so the two groups hand out identical key text.
		/// </summary>
		public static readonly StaticString Lifetime = "Lifetime";

		public static readonly StaticString CurrentTurn = "CurrentTurn";

		public static readonly StaticString LastTurn = "LastTurn";

		/// <summary>
		/// Compare StarSystem.GlobalScore, whose text is "SystemGlobalScore". The two scores use
		/// distinct texts even though both field names end in GlobalScore.
		/// </summary>
		public static readonly StaticString EmpireGlobalScore = "EmpireGlobalScore";

		public static readonly StaticString NumberOfGalaxyNodes = "NumberOfGalaxyNodes";

		public static readonly StaticString NumberOfInitialAvailableStarSystemNodes = "NumberOfInitialAvailableStarSystemNodes";

		/// <summary>
		/// NumberOfMajorEmpires and Marketplace.MajorEmpiresCount word the same idea differently,
		/// so they are two separate texts.
		/// </summary>
		public static readonly StaticString NumberOfMajorEmpires = "NumberOfMajorEmpires";

		public static readonly StaticString NumberOfMinorEmpires = "NumberOfMinorEmpires";

		public static readonly StaticString NumberOfNonEliminatedMajorEmpires = "NumberOfNonEliminatedMajorEmpires";

		/// <summary>
		/// The Net*, Empire*, Empire*Upkeep and Empire*Accumulator fields form parallel families
		/// over repeated resource stems such as Money, Research, EmpirePoint, Growth and
		/// Production. A stem present in one family can be missing from another; for example, there
		/// is no NetEmpireGrowth-style upkeep for Growth. Check each family separately.
		/// </summary>
		public static readonly StaticString NetEmpireGrowth = "NetEmpireGrowth";

		public static readonly StaticString NetEmpireProduction = "NetEmpireProduction";

		public static readonly StaticString NetEmpireMoney = "NetEmpireMoney";

		public static readonly StaticString NetEmpireResearch = "NetEmpireResearch";

		public static readonly StaticString NetEmpireEmpirePoint = "NetEmpireEmpirePoint";

		public static readonly StaticString NetEmpireLifeforce = "NetEmpireLifeforce";

		/// <summary>
		/// EmpireMoney, EmpireResearch and EmpireEmpirePoint are the bare texts. The Net*, *Upkeep,
		/// *Accumulator and *Stock keys are all built by adding a word before or after these stems.
		/// </summary>
		public static readonly StaticString EmpireMoney = "EmpireMoney";

		public static readonly StaticString EmpireResearch = "EmpireResearch";

		public static readonly StaticString EmpireEmpirePoint = "EmpireEmpirePoint";

		/// <summary>
		/// Law.EmpireMoneyUpkeep repeats this text exactly, as Law.EmpireEmpirePointUpkeep does for
		/// EmpireEmpirePointUpkeep two fields below.
		/// </summary>
		public static readonly StaticString EmpireMoneyUpkeep = "EmpireMoneyUpkeep";

		public static readonly StaticString EmpireResearchUpkeep = "EmpireResearchUpkeep";

		public static readonly StaticString EmpireEmpirePointUpkeep = "EmpireEmpirePointUpkeep";

		/// <summary>
		/// TimeBubble.EmpireTimeBubblesMoneyUpkeep holds this same literal, so both fields name one
		/// key text.
		/// </summary>
		public static readonly StaticString EmpireTimeBubblesMoneyUpkeep = "EmpireTimeBubblesMoneyUpkeep";

		/// <summary>
		/// The field name and the literal disagree. The key text is "LawUpkeep", which shares its
		/// stem with LawUpkeepMultiplier on the next field rather than following the Empire*Upkeep
		/// pattern of its neighbours.
		/// </summary>
		public static readonly StaticString EmpireLawsUpkeep = "LawUpkeep";

		public static readonly StaticString LawUpkeepMultiplier = "LawUpkeepMultiplier";

		/// <summary>
		/// The accumulator keys cover Money, Research, Growth, EmpirePoint and Production.
		/// CommandPointsAccumulator and TradingRoutesIncomeAccumulator further down use the same
		/// "Accumulator" suffix on other stems.
		/// </summary>
		public static readonly StaticString EmpireMoneyAccumulator = "EmpireMoneyAccumulator";

		public static readonly StaticString EmpireResearchAccumulator = "EmpireResearchAccumulator";

		public static readonly StaticString EmpireGrowthAccumulator = "EmpireGrowthAccumulator";

		public static readonly StaticString EmpireEmpirePointAccumulator = "EmpireEmpirePointAccumulator";

		public static readonly StaticString EmpireProductionAccumulator = "EmpireProductionAccumulator";

		public static readonly StaticString BankAccount = "BankAccount";

		/// <summary>
		/// Marketplace.DustGlobalProduction holds the same literal, and Marketplace adds a separate
		/// DustGlobalProductionLastTurn text that has no counterpart here.
		/// </summary>
		public static readonly StaticString DustGlobalProduction = "DustGlobalProduction";

		public static readonly StaticString DustInflation = "DustInflation";

		/// <summary>
		/// Stock keys pair with Maximum* keys whose text is the stock text with "Maximum" in front,
		/// such as MaximumEmpireResearchStock and MaximumEmpireLifeforceStock.
		/// EmpireEmpirePointStock has no such maximum partner in this class.
		/// </summary>
		public static readonly StaticString EmpireEmpirePointStock = "EmpireEmpirePointStock";

		public static readonly StaticString EmpireResearchStock = "EmpireResearchStock";

		public static readonly StaticString MothershipCount = "MothershipCount";

		public static readonly StaticString MaximumEmpireResearchStock = "MaximumEmpireResearchStock";

		public static readonly StaticString EmpireLifeforceStock = "EmpireLifeforceStock";

		public static readonly StaticString MaximumEmpireLifeforceStock = "MaximumEmpireLifeforceStock";

		public static readonly StaticString EmpireGrowth = "EmpireGrowth";

		/// <summary>
		/// StarSystem.Happiness and Planet.Happiness use this same text, so the literal by itself
		/// does not tell the three apart.
		/// </summary>
		public static readonly StaticString Happiness = "Happiness";

		/// <summary>
		/// StarSystem.SystemObedience is a different text. Only this empire group uses the bare
		/// "Obedience".
		/// </summary>
		public static readonly StaticString Obedience = "Obedience";

		public static readonly StaticString GovernmentChangeHappinessMultiplier = "GovernmentChangeHappinessMultiplier";

		public static readonly StaticString BoostHappinessOnColonies = "BoostHappinessOnColonies";

		public static readonly StaticString BoostColonyShipReduction = "BoostColonyShipReduction";

		public static readonly StaticString UnhappyPopulationPercent = "UnhappyPopulationPercent";

		/// <summary>
		/// OverColonizationThreshold, OverColonizationConstant and OverColonizationThresholdHissho
		/// are three independent texts that share the OverColonization prefix.
		/// StarSystem.OverColonizationPenalties and HonorOvercolonizationPenalty below use the same
		/// idea with different casing of "colonization".
		/// </summary>
		public static readonly StaticString OverColonizationThreshold = "OverColonizationThreshold";

		public static readonly StaticString OverColonizationConstant = "OverColonizationConstant";

		public static readonly StaticString OverColonizationThresholdHissho = "OverColonizationThresholdHissho";

		/// <summary>
		/// StarSystem.Population and Planet.Population share this text. The nested Population
		/// class, despite its name, holds no key with this exact text.
		/// </summary>
		public static readonly StaticString Population = "Population";

		public static readonly StaticString PopulationBoostCostMultiplier = "PopulationBoostCostMultiplier";

		public static readonly StaticString DetectionLevel = "DetectionLevel";

		public static readonly StaticString ExpeditionPower = "ExpeditionPower";

		/// <summary>
		/// The Probe* keys here are prefixed versions of texts found unprefixed in the Probe group,
		/// such as "ProbeVisionRange" against Probe's "VisionRange". They never collide with those.
		/// </summary>
		public static readonly StaticString ProbeVisionRange = "ProbeVisionRange";

		/// <summary>
		/// Base, flat random and variable random lifetime are three separate texts. Nothing in this
		/// file combines them.
		/// </summary>
		public static readonly StaticString ProbeBaseLifetime = "ProbeBaseLifetime";

		public static readonly StaticString ProbeFlatRandomLifetime = "ProbeFlatRandomLifetime";

		public static readonly StaticString ProbeVariableRandomLifetime = "ProbeVariableRandomLifetime";

		public static readonly StaticString ProbeSpeed = "ProbeSpeed";

		public static readonly StaticString KnownSystemCount = "KnownSystemCount";

		public static readonly StaticString SystemCount = "SystemCount";

		public static readonly StaticString OutpostCount = "OutpostCount";

		public static readonly StaticString ProgressingOutpostCount = "ProgressingOutpostCount";

		public static readonly StaticString OutpostsSold = "OutpostsSold";

		public static readonly StaticString SystemOutpostSupply = "SystemOutpostSupply";

		/// <summary>
		/// HasAccessToMarketplace and StarSystem.HoldsMarketplace are different texts.
		/// </summary>
		public static readonly StaticString HasAccessToMarketplace = "HasAccessToMarketplace";

		public static readonly StaticString CanSellShips = "CanSellShips";

		public static readonly StaticString CanBuyHeroes = "CanBuyHeroes";

		public static readonly StaticString CanHaveTradingCompanies = "CanHaveTradingCompanies";

		public static readonly StaticString IgnoresColdWarRules = "IgnoresColdWarRules";

		public static readonly StaticString HasPopulationDiversityEffect = "HasPopulationDiversityEffect";

		public static readonly StaticString PopulationImmigrationRatio = "PopulationImmigrationRatio";

		public static readonly StaticString ProductionSpentGainedAsEmpirePointEnabled = "ProductionSpentGainedAsEmpirePointEnabled";

		public static readonly StaticString CanRootSystems = "CanRootSystems";

		public static readonly StaticString HasSuperColonizer = "HasSuperColonizer";

		public static readonly StaticString HasGhostSystems = "HasGhostSystems";

		public static readonly StaticString TurnsBeforeNextFreeSuperColonization = "TurnsBeforeNextFreeSuperColonization";

		/// <summary>
		/// The field name and the literal differ. The text is
		/// "SuperColonizationGoldenAgeDurationMax", which shares its stem with
		/// SuperColonizationGoldenAgeDurationIncrement on the next field rather than with
		/// TurnsBeforeNextFreeSuperColonization. It also ends in "Max" where most maximum keys in
		/// this class begin with "Maximum".
		/// </summary>
		public static readonly StaticString MaximumTurnsSinceSuperColonization = "SuperColonizationGoldenAgeDurationMax";

		public static readonly StaticString SuperColonizationGoldenAgeDurationIncrement = "SuperColonizationGoldenAgeDurationIncrement";

		/// <summary>
		/// IgnoresColdWarTradingRouteBlockade and IgnoresTradingRouteBlockade are distinct texts,
		/// and so is IgnoresColdWarRules above. Nothing here treats one as implying another.
		/// </summary>
		public static readonly StaticString IgnoresColdWarTradingRouteBlockade = "IgnoresColdWarTradingRouteBlockade";

		public static readonly StaticString IgnoresTradingRouteBlockade = "IgnoresTradingRouteBlockade";

		/// <summary>
		/// Fleet has each of these four movement texts without the "Base" prefix: WarpSpeed,
		/// WormholeSpeed, FreeMovementSpeed and PortalMaximumCost.
		/// </summary>
		public static readonly StaticString BaseWarpSpeed = "BaseWarpSpeed";

		public static readonly StaticString BaseWormholeSpeed = "BaseWormholeSpeed";

		/// <summary>
		/// CanUsePortals and CannotUsePortals are separate keys with separate texts. Nothing in
		/// this file ties one to the negation of the other.
		/// </summary>
		public static readonly StaticString CanUsePortals = "CanUsePortals";

		public static readonly StaticString CannotUsePortals = "CannotUsePortals";

		public static readonly StaticString BasePortalMaximumCost = "BasePortalMaximumCost";

		public static readonly StaticString BaseFreeMovementSpeed = "BaseFreeMovementSpeed";

		/// <summary>
		/// Fleet.MaximumCommandPoints carries the same text, and
		/// PirateEmpire.AdditionalMaximumCommandPoints is a longer, distinct one.
		/// </summary>
		public static readonly StaticString MaximumCommandPoints = "MaximumCommandPoints";

		public static readonly StaticString GameSpeedMultiplier = "GameSpeedMultiplier";

		public static readonly StaticString GameSpeedTimeMultiplier = "GameSpeedTimeMultiplier";

		public static readonly StaticString GameSpeedMinorPirateHackingStartMultiplier = "GameSpeedMinorPirateHackingStartMultiplier";

		/// <summary>
		/// BuyoutActivated and EmpirePointBuyoutActivated are independent texts, as are
		/// CanBuyoutOutposts and CanBuyoutAllOutposts further down.
		/// </summary>
		public static readonly StaticString BuyoutActivated = "BuyoutActivated";

		public static readonly StaticString EmpirePointBuyoutActivated = "EmpirePointBuyoutActivated";

		public static readonly StaticString MinorFactionsGameplayUnlocked = "MinorFactionsGameplayUnlocked";

		public static readonly StaticString MilitaryScreenGameplayUnlocked = "MilitaryScreenGameplayUnlocked";

		public static readonly StaticString GovernmentGameplayUnlocked = "GovernmentGameplayUnlocked";

		public static readonly StaticString TerraformationGameplayUnlocked = "TerraformationGameplayUnlocked";

		/// <summary>
		/// The *Unlocked and *Locked fields are separate texts for hero recruitment and for
		/// government gameplay. The two in each pair are independent keys, not one key read two
		/// ways.
		/// </summary>
		public static readonly StaticString HeroRecruitmentUnlocked = "HeroRecruitmentUnlocked";

		public static readonly StaticString HeroRecruitmentLocked = "HeroRecruitmentLocked";

		public static readonly StaticString HeroHealingLocked = "HeroHealingLocked";

		public static readonly StaticString GovernmentGameplayLocked = "GovernmentGameplayLocked";

		public static readonly StaticString HeroPurchaseInvisible = "HeroPurchaseInvisible";

		/// <summary>
		/// AcademyRestored and AcademyDestroyed are likewise two independent texts.
		/// </summary>
		public static readonly StaticString AcademyRestored = "AcademyRestored";

		public static readonly StaticString AcademyDestroyed = "AcademyDestroyed";

		public static readonly StaticString CuriositiesDiscovered = "CuriositiesDiscovered";

		/// <summary>
		/// Shares the Accumulator suffix with the resource accumulators above but uses the
		/// CommandPoints stem.
		/// </summary>
		public static readonly StaticString CommandPointsAccumulator = "CommandPointsAccumulator";

		/// <summary>
		/// Trading company limits come as Available/Maximum/Number triples over Headquarters and
		/// Subsidiaries, plus NumberOfTradingCompanies. There is no
		/// AvailableNumberOfTradingCompanySubsidiaries text.
		/// </summary>
		public static readonly StaticString AvailableNumberOfTradingCompanyHeadquarters = "AvailableNumberOfTradingCompanyHeadquarters";

		public static readonly StaticString MaximumNumberOfTradingCompanyHeadquarters = "MaximumNumberOfTradingCompanyHeadquarters";

		public static readonly StaticString MaximumNumberOfTradingCompanySubsidiaries = "MaximumNumberOfTradingCompanySubsidiaries";

		public static readonly StaticString NumberOfTradingCompanies = "NumberOfTradingCompanies";

		public static readonly StaticString NumberOfTradingCompanyHeadquarters = "NumberOfTradingCompanyHeadquarters";

		public static readonly StaticString NumberOfTradingCompanySubsidiaries = "NumberOfTradingCompanySubsidiaries";

		/// <summary>
		/// TradingCompany mirrors this Accumulator/Threshold/PreviousThreshold shape with its
		/// TradingRoutesExperience, TradingRoutesExperienceThreshold and
		/// TradingRoutesPreviousExperienceThreshold texts, though the word order differs.
		/// </summary>
		public static readonly StaticString TradingRoutesIncomeAccumulator = "TradingRoutesIncomeAccumulator";

		public static readonly StaticString TradingRoutesIncomeThreshold = "TradingRoutesIncomeThreshold";

		public static readonly StaticString TradingRoutesIncomePreviousThreshold = "TradingRoutesIncomePreviousThreshold";

		/// <summary>
		/// Fleet.TradingRouteBlockadePower is the same stem without "Multiplier".
		/// </summary>
		public static readonly StaticString TradingRouteBlockadePowerMultiplier = "TradingRouteBlockadePowerMultiplier";

		/// <summary>
		/// The text inserts an underscore ("TradingRouteIncome_EmpireMoney") that the field name
		/// leaves out, and the research field on the next line does the same. The part after the
		/// underscore matches the EmpireMoney and EmpireResearch texts. StarSystem's
		/// TradingRoutesBonus_* texts use "Routes" and "Bonus" instead.
		/// </summary>
		public static readonly StaticString TradingRouteIncomeEmpireMoney = "TradingRouteIncome_EmpireMoney";

		public static readonly StaticString TradingRouteIncomeEmpireResearch = "TradingRouteIncome_EmpireResearch";

		public static readonly StaticString CanBuyoutOutposts = "CanBuyoutOutposts";

		public static readonly StaticString CanBuyoutAllOutposts = "CanBuyoutAllOutposts";

		/// <summary>
		/// The OutpostBuyoutCostTurnMalusStock text pairs with MaximumOutpostBuyoutCostTurnMalus,
		/// but the maximum text drops the "Stock" suffix.
		/// </summary>
		public static readonly StaticString OutpostBuyoutCostTurnMalusStock = "OutpostBuyoutCostTurnMalusStock";

		public static readonly StaticString MaximumOutpostBuyoutCostTurnMalus = "MaximumOutpostBuyoutCostTurnMalus";

		/// <summary>
		/// CanConvertSystem and CanAutoConvertSystem are distinct texts. StarSystem.CanBeConverted
		/// is a third.
		/// </summary>
		public static readonly StaticString CanConvertSystem = "CanConvertSystem";

		public static readonly StaticString CanAutoConvertSystem = "CanAutoConvertSystem";

		/// <summary>
		/// The empire manpower set follows the Stock/plain/Net/Upkeep/Maximum naming of the other
		/// resources. StarSystem, Ship and Citadel each have their own manpower sets with System,
		/// Ship and Citadel in the text, so none of these keys collide.
		/// </summary>
		public static readonly StaticString EmpireManpowerStock = "EmpireManpowerStock";

		public static readonly StaticString EmpireManpower = "EmpireManpower";

		public static readonly StaticString NetEmpireManpower = "NetEmpireManpower";

		public static readonly StaticString EmpireManpowerUpkeep = "EmpireManpowerUpkeep";

		public static readonly StaticString MaximumEmpireManpowerStock = "MaximumEmpireManpowerStock";

		public static readonly StaticString BonusManpower = "BonusManpower";

		public static readonly StaticString MaximumManpowerPerGroundBattleTurn = "MaximumManpowerPerGroundBattleTurn";

		/// <summary>
		/// These two empire-wide multipliers have no slot. The per-troop-type templates below reuse
		/// the ImprovementDestruction and PopulationDestruction stems with a troop type name in
		/// front and "Bonus" after.
		/// </summary>
		public static readonly StaticString ImprovementDestructionCountMultiplier = "ImprovementDestructionCountMultiplier";

		public static readonly StaticString PopulationDestructionCountMultiplier = "PopulationDestructionCountMultiplier";

		/// <summary>
		/// Unlike the TroopType* fields that follow, this one is a finished StaticString with no
		/// slot. Its text, "TotalManpowerWeight", does not follow the field name.
		/// </summary>
		public static readonly StaticString TroopTypeManpowerTotalWeight = "TotalManpowerWeight";

		/// <summary>
		/// From here to TroopTypePopulationDestructionCountBonus, every field is a plain string
		/// rather than a StaticString, and each holds a {0} slot for a troop type name. For a troop
		/// type named X, string.Format(TroopTypeUnlocked, X) gives "XManpowerUnlocked".
		/// </summary>
		public static readonly string TroopTypeUnlocked = "{0}ManpowerUnlocked";

		/// <summary>
		/// The CustomWeight and Weight templates give different texts for the same troop type:
		/// "XManpowerCustomWeight" against "XManpowerWeight" on the next field.
		/// </summary>
		public static readonly string TroopTypeManpowerCustomWeight = "{0}ManpowerCustomWeight";

		public static readonly string TroopTypeManpowerWeight = "{0}ManpowerWeight";

		/// <summary>
		/// The slot sits at the start, so every key built from these templates begins with the
		/// troop type name. A prefix search on one troop name finds all of its keys.
		/// </summary>
		public static readonly string TroopTypeManpowerCost = "{0}ManpowerCost";

		public static readonly string TroopTypeMaxHealth = "{0}MaxHealth";

		/// <summary>
		/// The Min and Max damage templates differ only after the slot. For X they give
		/// "XMinDamages" and "XMaxDamages".
		/// </summary>
		public static readonly string TroopTypeMinDamages = "{0}MinDamages";

		public static readonly string TroopTypeMaxDamages = "{0}MaxDamages";

		/// <summary>
		/// This template has two slots: {0} comes before "DamagesMultiplierAgainst" and {1} after
		/// it, so argument order matters. Formatting with (X, Y) yields
		/// "XDamagesMultiplierAgainstY", and (Y, X) yields a different key,
		/// "YDamagesMultiplierAgainstX". Passing only one argument makes string.Format throw a
		/// FormatException, because index 1 has no value.
		/// </summary>
		public static readonly string TroopTypeDamagesMultiplierAgainstTroopType = "{0}DamagesMultiplierAgainst{1}";

		/// <summary>
		/// The four destruction templates split by Improvement or Population and by Probability or
		/// Count. They put "Bonus" at the end, unlike the slotless *CountMultiplier fields above.
		/// </summary>
		public static readonly string TroopTypeImprovementDestructionProbabilityBonus = "{0}ImprovementDestructionProbabilityBonus";

		public static readonly string TroopTypeImprovementDestructionCountBonus = "{0}ImprovementDestructionCountBonus";

		public static readonly string TroopTypePopulationDestructionProbabilityBonus = "{0}PopulationDestructionProbabilityBonus";

		public static readonly string TroopTypePopulationDestructionCountBonus = "{0}PopulationDestructionCountBonus";

		/// <summary>
		/// Unlike the plain string fields around it, this one and the remaining fields in the class
		/// are finished StaticString texts, except for MoneyBasedElectionActionsOnPolitics.
		/// </summary>
		public static readonly StaticString LuxuryUnlockLevel = "LuxuryUnlockLevel";

		public static readonly StaticString TutorialLevel = "TutorialLevel";

		/// <summary>
		/// The text says "Force", while Diplomacy's ForcedTruceLowThreshold and
		/// ForcedTruceHighThreshold say "Forced". A search for one spelling misses the other.
		/// </summary>
		public static readonly StaticString ForceTruceCooldown = "ForceTruceCooldown";

		public static readonly StaticString QuestsCompleted = "QuestsCompleted";

		public static readonly StaticString WarsWon = "WarsWon";

		public static readonly StaticString ProductionSpentOnVictoryWonders = "ProductionSpentOnVictoryWonders";

		/// <summary>
		/// PlayDeckSlotsCount and PlayDeckUnlockedSlotsCount are separate texts.
		/// </summary>
		public static readonly StaticString PlayDeckSlotsCount = "PlayDeckSlotsCount";

		public static readonly StaticString PlayDeckUnlockedSlotsCount = "PlayDeckUnlockedSlotsCount";

		/// <summary>
		/// PlayDeckChangeCostRemainingTurns pairs by stem with PlayDeckChangeCostTurnsMax on the
		/// next field, which ends in "Max" rather than starting with "Maximum".
		/// </summary>
		public static readonly StaticString PlayDeckChangeCostRemainingTurns = "PlayDeckChangeCostRemainingTurns";

		public static readonly StaticString PlayDeckChangeCostTurnsMax = "PlayDeckChangeCostTurnsMax";

		/// <summary>
		/// MaximumTimeBubblesCount, TimeBubblesCount and TotalTimeBubblesBuiltCount are three
		/// distinct texts. Nothing here links the current count to the total built.
		/// </summary>
		public static readonly StaticString MaximumTimeBubblesCount = "MaximumTimeBubblesCount";

		public static readonly StaticString TimeBubblesCount = "TimeBubblesCount";

		public static readonly StaticString TotalTimeBubblesBuiltCount = "TotalTimeBubblesBuiltCount";

		public static readonly StaticString DeedsAchieved = "DeedsAchieved";

		/// <summary>
		/// Diplomacy.SeesAllFleets repeats this text. SeesSomeEnemyFleets and
		/// FleetsCanBeSeenByEnemies are unrelated texts.
		/// </summary>
		public static readonly StaticString SeesAllFleets = "SeesAllFleets";

		public static readonly StaticString SeesSomeEnemyFleets = "SeesSomeEnemyFleets";

		public static readonly StaticString FleetsCanBeSeenByEnemies = "FleetsCanBeSeenByEnemies";

		/// <summary>
		/// EmpireBattleWon and EmpireBattleWonStock are distinct keys. Only the Stock suffix
		/// separates them.
		/// </summary>
		public static readonly StaticString EmpireBattleWon = "EmpireBattleWon";

		public static readonly StaticString EmpireBattleWonStock = "EmpireBattleWonStock";

		public static readonly StaticString TechnologiesUnlockedFirst = "TechnologiesUnlockedFirst";

		public static readonly StaticString HappinessStatusMinimumRebellionIndex = "HappinessStatusMinimumRebellionIndex";

		/// <summary>
		/// This is another plain-string template, placed among StaticString fields. Filling {0}
		/// with a politics name P gives "PMoneyBasedElectionActions"; the field name's "OnPolitics"
		/// does not appear in the text.
		/// </summary>
		public static readonly string MoneyBasedElectionActionsOnPolitics = "{0}MoneyBasedElectionActions";

		/// <summary>
		/// Fleet.RootingIncreasePerTurn is the increasing counterpart by name, and it lives in a
		/// different group.
		/// </summary>
		public static readonly StaticString RootingDecreasePerTurn = "RootingDecreasePerTurn";

		public static readonly StaticString RootingIsolatedRadius = "RootingIsolatedRadius";

		/// <summary>
		/// RootsVisionRadius and RootsFogOfWarRadius use "Radius", as TimeBubble does. Most vision
		/// keys elsewhere use "Range".
		/// </summary>
		public static readonly StaticString RootsVisionRadius = "RootsVisionRadius";

		public static readonly StaticString RootsFogOfWarRadius = "RootsFogOfWarRadius";

		/// <summary>
		/// FriendlyRootLaneCostMultiplier and HostileRootLaneCostMultiplier differ only in their
		/// first word.
		/// </summary>
		public static readonly StaticString FriendlyRootLaneCostMultiplier = "FriendlyRootLaneCostMultiplier";

		public static readonly StaticString HostileRootLaneCostMultiplier = "HostileRootLaneCostMultiplier";

		public static readonly StaticString GlobalGuardiansCount = "GlobalGuardiansCount";

		public static readonly StaticString UnrootedSystemsCount = "UnrootedSystemsCount";

		/// <summary>
		/// Empire.MaximumFleetCount and PirateLair.MaximumPirateFleetCount are different texts.
		/// </summary>
		public static readonly StaticString MaximumFleetCount = "MaximumFleetCount";

		public static readonly StaticString NeighbouringMajorEmpiresCount = "NeighbouringMajorEmpiresCount";

		public static readonly StaticString NeighbouringMinorEmpiresCount = "NeighbouringMinorEmpiresCount";

		/// <summary>
		/// BaseMinorFleetSpawnCooldown and MinorFleetSpawnCooldownStock share a stem. PirateEmpire
		/// uses a Base/plain pair, BaseTurnsBeforeFleetSpawn and TurnsBeforeFleetSpawn, instead.
		/// </summary>
		public static readonly StaticString BaseMinorFleetSpawnCooldown = "BaseMinorFleetSpawnCooldown";

		public static readonly StaticString MinorFleetSpawnCooldownStock = "MinorFleetSpawnCooldownStock";

		public static readonly StaticString InfluencedSystemsCount = "InfluencedSystemsCount";

		public static readonly StaticString NeighbourRadius = "NeighbourRadius";

		public static readonly StaticString RetrofitCostMultiplier = "RetrofitCostMultiplier";

		public static readonly StaticString CanUseStrategicForRecipe = "CanUseStrategicForRecipe";

		/// <summary>
		/// PirateLairsDestroyed, PirateMarksBought and PirateLairLootMultiplier share only the
		/// "Pirate" prefix.
		/// </summary>
		public static readonly StaticString PirateLairsDestroyed = "PirateLairsDestroyed";

		public static readonly StaticString PirateMarksBought = "PirateMarksBought";

		public static readonly StaticString PirateLairLootMultiplier = "PirateLairLootMultiplier";

		public static readonly StaticString SimplifiedBattleDamageMultiplier = "SimplifiedBattleDamageMultiplier";

		public static readonly StaticString HasAffinityGeneHunter = "HasAffinityGeneHunter";

		public static readonly StaticString MiningProbeDestructionGainsMultiplier = "MiningProbeDestructionGainsMultiplier";

		/// <summary>
		/// The honor keys here are EmpireHonorStock, NetEmpireHonor, UnclampedNetEmpireHonor,
		/// EmpireHonorDecay and LowestEmpireHonorStock. "Unclamped" and "Lowest" make separate
		/// texts, not modifiers on the net or stock keys.
		/// </summary>
		public static readonly StaticString CanUseHonor = "CanUseHonor";

		public static readonly StaticString HonorOvercolonizationPenalty = "HonorOvercolonizationPenalty";

		public static readonly StaticString EmpireHonorStock = "EmpireHonorStock";

		public static readonly StaticString NetEmpireHonor = "NetEmpireHonor";

		public static readonly StaticString UnclampedNetEmpireHonor = "UnclampedNetEmpireHonor";

		public static readonly StaticString EmpireHonorDecay = "EmpireHonorDecay";

		public static readonly StaticString LowestEmpireHonorStock = "LowestEmpireHonorStock";

		public static readonly StaticString HonorActionsUsageCount = "HonorActionsUsageCount";

		/// <summary>
		/// KeepsGovernmentOnEmpireRebellion and SystemRebellionCountOnEmpireRebellion share the
		/// "OnEmpireRebellion" suffix. The Senate group holds the Rebellion* trigger and rate
		/// texts.
		/// </summary>
		public static readonly StaticString KeepsGovernmentOnEmpireRebellion = "KeepsGovernmentOnEmpireRebellion";

		public static readonly StaticString SystemRebellionCountOnEmpireRebellion = "SystemRebellionCountOnEmpireRebellion";

		public static readonly StaticString EnemyShipHealthLostOnObliteration = "EnemyShipHealthLostOnObliteration";

		/// <summary>
		/// MaximumJuggernauts, MaximumJuggernautsTechnologyIncrement, MaximumJuggernautsTotal and
		/// MaximumJuggernautsBonusFromGalaxySize are four distinct texts sharing one prefix, so a
		/// prefix search for the first finds all four.
		/// </summary>
		public static readonly StaticString MaximumJuggernauts = "MaximumJuggernauts";

		public static readonly StaticString JuggernautCount = "JuggernautCount";

		public static readonly StaticString MaximumJuggernautsTechnologyIncrement = "MaximumJuggernautsTechnologyIncrement";

		public static readonly StaticString JuggernautTechnologiesResearched = "JuggernautTechnologiesResearched";

		public static readonly StaticString MaximumJuggernautsTotal = "MaximumJuggernautsTotal";

		public static readonly StaticString MaximumJuggernautsBonusFromGalaxySize = "MaximumJuggernautsBonusFromGalaxySize";

		/// <summary>
		/// ObliteratorCount, BattleshipCount and CitadelCount sit beside the juggernaut counts as
		/// separate texts.
		/// </summary>
		public static readonly StaticString ObliteratorCount = "ObliteratorCount";

		public static readonly StaticString BattleshipCount = "BattleshipCount";

		public static readonly StaticString CitadelCount = "CitadelCount";

		public static readonly StaticString LostJuggernautCount = "LostJuggernautCount";

		/// <summary>
		/// There are eight Juggernaut*ModulesCount texts: Mining, SystemSupport, Research,
		/// SpecialNode, Terraformation, Restoration, Anomaly and Exotic. Each literal matches its
		/// field name exactly.
		/// </summary>
		public static readonly StaticString JuggernautMiningModulesCount = "JuggernautMiningModulesCount";

		public static readonly StaticString JuggernautSystemSupportModulesCount = "JuggernautSystemSupportModulesCount";

		public static readonly StaticString JuggernautResearchModulesCount = "JuggernautResearchModulesCount";

		public static readonly StaticString JuggernautSpecialNodeModulesCount = "JuggernautSpecialNodeModulesCount";

		public static readonly StaticString JuggernautTerraformationModulesCount = "JuggernautTerraformationModulesCount";

		public static readonly StaticString JuggernautRestorationModulesCount = "JuggernautRestorationModulesCount";

		public static readonly StaticString JuggernautAnomalyModulesCount = "JuggernautAnomalyModulesCount";

		public static readonly StaticString JuggernautExoticModulesCount = "JuggernautExoticModulesCount";

		public static readonly StaticString SystemsCapturedCount = "SystemsCapturedCount";

		public static readonly StaticString HasHisshosFestivals = "HasHisshosFestivals";

		public static readonly StaticString IsPirateHater = "IsPirateHater";

		public static readonly StaticString SeesEnemyPathfinding = "SeesEnemyPathfinding";

		/// <summary>
		/// Ship.PreventsEnemyRetreat carries this same text.
		/// </summary>
		public static readonly StaticString PreventsEnemyRetreat = "PreventsEnemyRetreat";

		/// <summary>
		/// The processing power stock has both a Minimum and a Maximum text. Most stocks in this
		/// class have only a Maximum.
		/// </summary>
		public static readonly StaticString EmpireProcessingPowerStock = "EmpireProcessingPowerStock";

		public static readonly StaticString MinimumEmpireProcessingPowerStock = "MinimumEmpireProcessingPowerStock";

		public static readonly StaticString MaximumEmpireProcessingPowerStock = "MaximumEmpireProcessingPowerStock";

		/// <summary>
		/// NetHackingOperationProgress and NetTraceOperationProgress differ only in their second
		/// word.
		/// </summary>
		public static readonly StaticString NetHackingOperationProgress = "NetHackingOperationProgress";

		public static readonly StaticString NetTraceOperationProgress = "NetTraceOperationProgress";

		/// <summary>
		/// HackingWarpSpeed, HackingNonWarpSpeed and HackingNodeSpeed are three texts. The speed
		/// multipliers live in DiplomaticEmpire, StarSystem, HackingProgram,
		/// HackingOperationBackdoor and TimeBubble.
		/// </summary>
		public static readonly StaticString HackingWarpSpeed = "HackingWarpSpeed";

		public static readonly StaticString HackingNonWarpSpeed = "HackingNonWarpSpeed";

		public static readonly StaticString HackingNodeSpeed = "HackingNodeSpeed";

		public static readonly StaticString MaximumHackingFreeMoveRange = "MaximumHackingFreeMoveRange";

		public static readonly StaticString MaximumHackingOperationsCount = "MaximumHackingOperationsCount";

		/// <summary>
		/// TurnsBeforeNextPVEHack pairs with MaximumTurnsBeforeNextPVEHack on the next field by a
		/// "Maximum" prefix.
		/// </summary>
		public static readonly StaticString TurnsBeforeNextPVEHack = "TurnsBeforeNextPVEHack";

		public static readonly StaticString MaximumTurnsBeforeNextPVEHack = "MaximumTurnsBeforeNextPVEHack";

		/// <summary>
		/// The buyout and sellout tax rate multipliers are two texts. Marketplace holds the tax
		/// rate texts themselves.
		/// </summary>
		public static readonly StaticString TaxRateBuyoutMultiplier = "TaxRateBuyoutMultiplier";

		public static readonly StaticString TaxRateSelloutMultiplier = "TaxRateSelloutMultiplier";

		/// <summary>
		/// These carry a "DetectionProbe" prefix. The DetectionProbe group uses the bare
		/// VisionRange and VisionStrength texts, so the two sets never collide.
		/// </summary>
		public static readonly StaticString DetectionProbeVisionRange = "DetectionProbeVisionRange";

		public static readonly StaticString DetectionProbeVisionStrength = "DetectionProbeVisionStrength";

		public static readonly StaticString HasHiddenHomeSystem = "HasHiddenHomeSystem";

		public static readonly StaticString TraitorsCount = "TraitorsCount";

		public static readonly StaticString KillForeignPopulationOnInvade = "KillForeignPopulationOnInvade";

		public static readonly StaticString FleetsSpawnInvisible = "FleetsSpawnInvisible";
	}

	/// <summary>
	/// Five keys grouped under DiplomaticEmpire. HonorGainMultiplier repeats
	/// Ship.HonorGainMultiplier's text. HackingSpeedMultiplier is shorter than the ForSelf,
	/// ForOthers and From* variants elsewhere, so it does not collide with any of them.
	/// </summary>
	public static class DiplomaticEmpire
	{
		/// <summary>
		/// FactionPactCurrentTurn is distinct from the plain "CurrentTurn" texts used by the outer
		/// class and Empire.
		/// </summary>
		public static readonly StaticString FactionPactCurrentTurn = "FactionPactCurrentTurn";

		public static readonly StaticString FactionPactEmpirePointUpkeep = "FactionPactEmpirePointUpkeep";

		public static readonly StaticString PirateMarksFleetRecruitmentRange = "PirateMarksFleetRecruitmentRange";

		public static readonly StaticString HonorGainMultiplier = "HonorGainMultiplier";

		public static readonly StaticString HackingSpeedMultiplier = "HackingSpeedMultiplier";
	}

	/// <summary>
	/// AdditionalMaximumCommandPoints is a distinct text from the shared "MaximumCommandPoints" of
	/// Empire and Fleet.
	/// </summary>
	public static class PirateEmpire
	{
		public static readonly StaticString AdditionalMaximumCommandPoints = "AdditionalMaximumCommandPoints";

		public static readonly StaticString PowerPointsStock = "PowerPointsStock";

		public static readonly StaticString MaximumLairsByEmpire = "MaximumLairsByEmpire";

		/// <summary>
		/// TurnsBeforeFleetSpawn and BaseTurnsBeforeFleetSpawn differ only by the "Base" prefix.
		/// </summary>
		public static readonly StaticString TurnsBeforeFleetSpawn = "TurnsBeforeFleetSpawn";

		public static readonly StaticString BaseTurnsBeforeFleetSpawn = "BaseTurnsBeforeFleetSpawn";

		public static readonly StaticString PirateReinforcementsStock = "PirateReinforcementsStock";
	}

	/// <summary>
	/// A single key. Its text differs from Empire.MaximumFleetCount by the word "Pirate".
	/// </summary>
	public static class PirateLair
	{
		public static readonly StaticString MaximumPirateFleetCount = "MaximumPirateFleetCount";
	}

	/// <summary>
	/// Star system keys. Several texts repeat those of other groups, including Population,
	/// MaximumPopulation, Happiness, VisionRange, FogOfWarRange and the
	/// HackingSpeedMultiplierForSelf/ForOthers pair. Six GroundBattle fields hold {0} slots even
	/// though they are typed StaticString.
	/// </summary>
	public static class StarSystem
	{
		/// <summary>
		/// The field name drops the "System" prefix, but the key text keeps it:
		/// "SystemGlobalScore".
		/// </summary>
		public static readonly StaticString GlobalScore = "SystemGlobalScore";

		public static readonly StaticString Population = "Population";

		/// <summary>
		/// Planet.MaximumPopulation shares this text. MaximumPlanetPopulation on the next field is
		/// a different one.
		/// </summary>
		public static readonly StaticString MaximumPopulation = "MaximumPopulation";

		public static readonly StaticString MaximumPlanetPopulation = "MaximumPlanetPopulation";

		/// <summary>
		/// NetSystemGrowth, SystemGrowthStock, PopulationWithGrowth and MaximumSystemGrowthStock
		/// further down all carry "Growth" but are separate texts.
		/// </summary>
		public static readonly StaticString NetSystemGrowth = "NetSystemGrowth";

		public static readonly StaticString SystemGrowthStock = "SystemGrowthStock";

		public static readonly StaticString PopulationWithGrowth = "PopulationWithGrowth";

		/// <summary>
		/// The parasite points keys form a Stock/Net/Threshold trio.
		/// </summary>
		public static readonly StaticString ParasitePointsStock = "ParasitePointsStock";

		public static readonly StaticString NetParasitePoints = "NetParasitePoints";

		public static readonly StaticString ParasitePointsThreshold = "ParasitePointsThreshold";

		/// <summary>
		/// The migration texts here use "SystemMigration". OutpostMigrationFlux uses
		/// "SystemOutpostMigration", so the two sets stay apart.
		/// </summary>
		public static readonly StaticString MigrationScore = "MigrationScore";

		public static readonly StaticString SystemMigrationGrowthStock = "SystemMigrationGrowthStock";

		public static readonly StaticString NetSystemMigrationGrowth = "NetSystemMigrationGrowth";

		/// <summary>
		/// SpaceportCapacity pairs with SpaceportMaximumCapacity. Here "Maximum" sits in the middle
		/// rather than at the front.
		/// </summary>
		public static readonly StaticString SpaceportCapacity = "SpaceportCapacity";

		public static readonly StaticString SpaceportMaximumCapacity = "SpaceportMaximumCapacity";

		/// <summary>
		/// The unprefixed and Net* forms of this text are in OutpostMigrationFlux. All three texts
		/// are distinct.
		/// </summary>
		public static readonly StaticString BaseTurnsBeforeAutomatedShipRequest = "BaseTurnsBeforeAutomatedShipRequest";

		public static readonly StaticString Happiness = "Happiness";

		public static readonly StaticString HappinessMalusFromPoliticsSupport = "HappinessMalusFromPoliticsSupport";

		/// <summary>
		/// OwnerShipRecoveryRate and OwnerShipDecayRate capitalise the S, while Ownership does not.
		/// The texts are taken exactly as written, so "OwnershipRecoveryRate" would be a different
		/// string.
		/// </summary>
		public static readonly StaticString Ownership = "Ownership";

		public static readonly StaticString OwnerShipRecoveryRate = "OwnerShipRecoveryRate";

		public static readonly StaticString OwnerShipDecayRate = "OwnerShipDecayRate";

		public static readonly StaticString LostSystemDecayRate = "LostSystemDecayRate";

		/// <summary>
		/// These are the per-system Net* texts for Production, Money, Research and EmpirePoint.
		/// There is no NetSystemGrowth-style counterpart of the upkeep keys beyond
		/// SystemMoneyUpkeep and SystemGrowthUpkeep.
		/// </summary>
		public static readonly StaticString NetSystemProduction = "NetSystemProduction";

		public static readonly StaticString NetSystemMoney = "NetSystemMoney";

		public static readonly StaticString NetSystemResearch = "NetSystemResearch";

		public static readonly StaticString NetSystemEmpirePoint = "NetSystemEmpirePoint";

		public static readonly StaticString SystemMoneyUpkeep = "SystemMoneyUpkeep";

		public static readonly StaticString SystemGrowthUpkeep = "SystemGrowthUpkeep";

		/// <summary>
		/// MaximumSystemProductionStock further down is this text with "Maximum" in front.
		/// SystemGrowthStock pairs with MaximumSystemGrowthStock the same way.
		/// </summary>
		public static readonly StaticString SystemProductionStock = "SystemProductionStock";

		/// <summary>
		/// SystemInfluenceStock, SystemInfluenceRadius, SystemNextInfluenceRadiusEstimation and
		/// SystemInfluenceForInvader share the SystemInfluence stem only loosely; the estimation
		/// text puts "Next" inside it.
		/// </summary>
		public static readonly StaticString SystemInfluenceStock = "SystemInfluenceStock";

		public static readonly StaticString SystemInfluenceRadius = "SystemInfluenceRadius";

		public static readonly StaticString SystemNextInfluenceRadiusEstimation = "SystemNextInfluenceRadiusEstimation";

		public static readonly StaticString SystemInfluenceForInvader = "SystemInfluenceForInvader";

		/// <summary>
		/// VisionRange and FogOfWarRange repeat in Ship, Fleet and Probe. AdditionalVisionRange
		/// exists only in this group.
		/// </summary>
		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString AdditionalVisionRange = "AdditionalVisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		/// <summary>
		/// SystemManpowerStock, NetSystemManpower, MaximumSystemManpower, SystemManpowerRefillRate
		/// and MaximumSystemManpowerRefillRate mirror the Ship and Citadel manpower sets field for
		/// field, differing only in the word after the prefix.
		/// </summary>
		public static readonly StaticString SystemManpowerStock = "SystemManpowerStock";

		public static readonly StaticString NetSystemManpower = "NetSystemManpower";

		public static readonly StaticString MaximumSystemManpower = "MaximumSystemManpower";

		public static readonly StaticString SystemManpowerRefillRate = "SystemManpowerRefillRate";

		public static readonly StaticString MaximumSystemManpowerRefillRate = "MaximumSystemManpowerRefillRate";

		/// <summary>
		/// There are attacker limits from Empire, Fleets and Ghosts, and a defender limit only from
		/// Ghosts. This group has no defender FromEmpire or FromFleets text.
		/// </summary>
		public static readonly StaticString GroundBattleRoundCountPerTurn = "GroundBattleRoundCountPerTurn";

		public static readonly StaticString GroundBattleAttackerManpowerLimitFromEmpire = "GroundBattleAttackerManpowerLimitFromEmpire";

		public static readonly StaticString GroundBattleAttackerManpowerLimitFromFleets = "GroundBattleAttackerManpowerLimitFromFleets";

		public static readonly StaticString GroundBattleAttackerManpowerLimitFromGhosts = "GroundBattleAttackerManpowerLimitFromGhosts";

		public static readonly StaticString GroundBattleDefenderManpowerLimitFromGhosts = "GroundBattleDefenderManpowerLimitFromGhosts";

		public static readonly StaticString GroundBattleAttackerOwnership = "GroundBattleAttackerOwnership";

		/// <summary>
		/// Typed StaticString, yet the literal holds a {0} slot, unlike the plain-string templates
		/// in Empire. The braces are part of the stored text, so a concrete key comes from filling
		/// the slot in that text. An opponent label O gives "GroundBattleOManpowerLimit". The next
		/// five fields are of the same kind.
		/// </summary>
		public static readonly StaticString GroundBattleOpponentManpowerLimit = "GroundBattle{0}ManpowerLimit";

		/// <summary>
		/// Filled with the same label as the previous template, this gives that text plus "Bonus".
		/// The two keys share a prefix.
		/// </summary>
		public static readonly StaticString GroundBattleOpponentManpowerLimitBonus = "GroundBattle{0}ManpowerLimitBonus";

		/// <summary>
		/// The max health and damage multiplier templates put the slot after "GroundBattle" and
		/// before "Troops".
		/// </summary>
		public static readonly StaticString GroundBattleOpponentTroopsMaxHealthMultiplier = "GroundBattle{0}TroopsMaxHealthMultiplier";

		public static readonly StaticString GroundBattleOpponentTroopsDamageMultiplier = "GroundBattle{0}TroopsDamageMultiplier";

		/// <summary>
		/// The bombardment templates put the slot between "GroundBattleBombardment" and
		/// "DamagesMin" or "DamagesMax", so for O they give "GroundBattleBombardmentODamagesMin"
		/// and "GroundBattleBombardmentODamagesMax".
		/// </summary>
		public static readonly StaticString GroundBattleBombardmentOpponentDamagesMin = "GroundBattleBombardment{0}DamagesMin";

		public static readonly StaticString GroundBattleBombardmentOpponentDamagesMax = "GroundBattleBombardment{0}DamagesMax";

		/// <summary>
		/// There are four slotless probability texts, split by Bombardment or Round and by
		/// Improvement or Population destruction.
		/// </summary>
		public static readonly StaticString GroundBattleBombardmentImprovementDestructionProbability = "GroundBattleBombardmentImprovementDestructionProbability";

		public static readonly StaticString GroundBattleBombardmentPopulationDestructionProbability = "GroundBattleBombardmentPopulationDestructionProbability";

		public static readonly StaticString GroundBattleRoundImprovementDestructionProbability = "GroundBattleRoundImprovementDestructionProbability";

		public static readonly StaticString GroundBattleRoundPopulationDestructionProbability = "GroundBattleRoundPopulationDestructionProbability";

		/// <summary>
		/// The destroyed-count texts pair with the probability texts above by their Improvement and
		/// Population words.
		/// </summary>
		public static readonly StaticString GroundBattleDestroyedImprovementCount = "GroundBattleDestroyedImprovementCount";

		public static readonly StaticString GroundBattleDestroyedPopulationCount = "GroundBattleDestroyedPopulationCount";

		/// <summary>
		/// The conversion keys come as Permanent and Temporary pairs, each with a Rate and a Count
		/// text.
		/// </summary>
		public static readonly StaticString GroundBattlePopulationToManpowerPermanentConversionRate = "GroundBattlePopulationToManpowerPermanentConversionRate";

		public static readonly StaticString GroundBattlePopulationPermanentConversionCount = "GroundBattlePopulationPermanentConversionCount";

		public static readonly StaticString GroundBattlePopulationToManpowerTemporaryConversionRate = "GroundBattlePopulationToManpowerTemporaryConversionRate";

		public static readonly StaticString GroundBattlePopulationTemporaryConversionCount = "GroundBattlePopulationTemporaryConversionCount";

		public static readonly StaticString GroundBattleDefenderSurrender = "GroundBattleDefenderSurrender";

		public static readonly StaticString GroundBattleManpowerRecoveredAfterLoot = "GroundBattleManpowerRecoveredAfterLoot";

		/// <summary>
		/// OrbitingOffensivePower and OrbitingSiegePower are distinct. Fleet.SiegePower is yet
		/// another text.
		/// </summary>
		public static readonly StaticString OrbitingOffensivePower = "OrbitingOffensivePower";

		public static readonly StaticString OrbitingSiegePower = "OrbitingSiegePower";

		public static readonly StaticString SystemDefenseLoss = "SystemDefenseLoss";

		public static readonly StaticString SystemManpowerLoss = "SystemManpowerLoss";

		/// <summary>
		/// "Defense" here and SystemDefense further down are two different texts in this same
		/// class.
		/// </summary>
		public static readonly StaticString Defense = "Defense";

		public static readonly StaticString MaximumSystemGrowthStock = "MaximumSystemGrowthStock";

		public static readonly StaticString MaximumSystemProductionStock = "MaximumSystemProductionStock";

		public static readonly StaticString AvailablePopulationSlotsOnGhostSystems = "AvailablePopulationSlotsOnGhostSystems";

		public static readonly StaticString SystemLevel = "SystemLevel";

		public static readonly StaticString NbConstructedRecipes = "NbConstructedRecipes";

		public static readonly StaticString TotalNetLuxury = "TotalNetLuxury";

		/// <summary>
		/// The trading route keys in this group use three spellings: "TradingRoute",
		/// "TradingRoutes" and "TradingRoutesBonus_". Search for each separately.
		/// </summary>
		public static readonly StaticString TradingRouteSystemBaseIncome = "TradingRouteSystemBaseIncome";

		public static readonly StaticString TradingRoutesCumulatedLengthModifiers = "TradingRoutesCumulatedLengthModifiers";

		public static readonly StaticString TradingRoutesSystemOutputBonus = "TradingRoutesSystemOutputBonus";

		/// <summary>
		/// The field name says Income, while the text reads "TradingRoutesBonus_Growth", with
		/// plural "Routes" and an underscore. The production field on the next line has the same
		/// shape. Neither matches Empire's "TradingRouteIncome_" texts.
		/// </summary>
		public static readonly StaticString TradingRouteIncomeGrowth = "TradingRoutesBonus_Growth";

		public static readonly StaticString TradingRouteIncomeProduction = "TradingRoutesBonus_Production";

		public static readonly StaticString TradingRouteIncomeModifier = "TradingRouteIncomeModifier";

		public static readonly StaticString OutpostActionTradeRoutesCrossingBonus = "OutpostActionTradeRoutesCrossingBonus";

		public static readonly StaticString OverPopulationPenaltiesReduction = "OverPopulationPenaltiesReduction";

		public static readonly StaticString OverColonizationPenalties = "OverColonizationPenalties";

		public static readonly StaticString SystemDefense = "SystemDefense";

		/// <summary>
		/// RepresentativeWithPartyInSenateCount and RepresentativeWithoutPartyInSenateCount differ
		/// only by "With" against "Without".
		/// </summary>
		public static readonly StaticString RepresentativeWithPartyInSenateCount = "RepresentativeWithPartyInSenateCount";

		public static readonly StaticString RepresentativeWithoutPartyInSenateCount = "RepresentativeWithoutPartyInSenateCount";

		/// <summary>
		/// This group has SystemFood from the Food/Industry/Dust/Science/Prestige stems, and
		/// SystemGrowth through SystemEmpirePoint from the
		/// Growth/Production/Money/Research/EmpirePoint stems.
		/// </summary>
		public static readonly StaticString SystemFood = "SystemFood";

		public static readonly StaticString SystemGrowth = "SystemGrowth";

		public static readonly StaticString SystemProduction = "SystemProduction";

		public static readonly StaticString SystemMoney = "SystemMoney";

		public static readonly StaticString SystemResearch = "SystemResearch";

		public static readonly StaticString SystemEmpirePoint = "SystemEmpirePoint";

		/// <summary>
		/// The five BonusHeroSystem* texts use the Food/Industry/Dust/Science/Prestige stems,
		/// matching the Bonus* texts in the Population group.
		/// </summary>
		public static readonly StaticString BonusHeroSystemFood = "BonusHeroSystemFood";

		public static readonly StaticString BonusHeroSystemIndustry = "BonusHeroSystemIndustry";

		public static readonly StaticString BonusHeroSystemDust = "BonusHeroSystemDust";

		public static readonly StaticString BonusHeroSystemScience = "BonusHeroSystemScience";

		public static readonly StaticString BonusHeroSystemPrestige = "BonusHeroSystemPrestige";

		public static readonly StaticString WreckedMothershipCount = "WreckedMothershipCount";

		/// <summary>
		/// The Owned, Hostile and Friendly docked fleet counts are three texts differing only in
		/// their first word.
		/// </summary>
		public static readonly StaticString OwnedDockedFleetsCount = "OwnedDockedFleetsCount";

		public static readonly StaticString HostileDockedFleetsCount = "HostileDockedFleetsCount";

		public static readonly StaticString FriendlyDockedFleetsCount = "FriendlyDockedFleetsCount";

		public static readonly StaticString BlockadeOrbitingMilitaryPower = "BlockadeOrbitingMilitaryPower";

		public static readonly StaticString HoldsMarketplace = "HoldsMarketplace";

		public static readonly StaticString PoliticalOppositionThreshold = "PoliticalOppositionThreshold";

		public static readonly StaticString Quality = "Quality";

		public static readonly StaticString HasNativeHomeSystemOwner = "HasNativeHomeSystemOwner";

		public static readonly StaticString IncomingAutomatedShips = "IncomingAutomatedShips";

		public static readonly StaticString MaximumIncomingAutomatedShips = "MaximumIncomingAutomatedShips";

		/// <summary>
		/// These prefix Ship's FlatHealthRegeneration and HealthRegenerationRatio with
		/// "DockedFleets", so they never collide with the ship keys.
		/// </summary>
		public static readonly StaticString DockedFleetsFlatHealthRegeneration = "DockedFleetsFlatHealthRegeneration";

		public static readonly StaticString DockedFleetsHealthRegenerationRatio = "DockedFleetsHealthRegenerationRatio";

		public static readonly StaticString HasPortal = "HasPortal";

		/// <summary>
		/// HasObliteratorDefense and HasObliteratorSuperDefense are independent texts.
		/// </summary>
		public static readonly StaticString HasObliteratorDefense = "HasObliteratorDefense";

		public static readonly StaticString HasObliteratorSuperDefense = "HasObliteratorSuperDefense";

		/// <summary>
		/// The obliteration keys cover population lost, improvements lost, an improvement weight
		/// and a hero loss chance, each with "Obliteration" placed differently in the text.
		/// </summary>
		public static readonly StaticString PopulationLostOnObliteration = "PopulationLostOnObliteration";

		public static readonly StaticString ImprovementsLostOnObliteration = "ImprovementsLostOnObliteration";

		public static readonly StaticString ObliterationImprovementWeight = "ObliterationImprovementWeight";

		public static readonly StaticString HeroLossChanceOnObliteration = "HeroLossChanceOnObliteration";

		public static readonly StaticString TurnsSinceLastPillage = "TurnsSinceLastPillage";

		/// <summary>
		/// "SystemObedience" is distinct from Empire's "Obedience".
		/// </summary>
		public static readonly StaticString SystemObedience = "SystemObedience";

		public static readonly StaticString HasHonorSystemBonuses = "HasHonorSystemBonuses";

		public static readonly StaticString HonorStrategyUnlocked = "HonorStrategyUnlocked";

		public static readonly StaticString BonusHonorOnInfluencedFleets = "BonusHonorOnInfluencedFleets";

		/// <summary>
		/// BuildingVictoryWonder and HasVictoryWonder are separate texts.
		/// </summary>
		public static readonly StaticString BuildingVictoryWonder = "BuildingVictoryWonder";

		public static readonly StaticString HasVictoryWonder = "HasVictoryWonder";

		public static readonly StaticString AutomaticallyTurnsIntoColony = "AutomaticallyTurnsIntoColony";

		public static readonly StaticString BestSystemScore = "BestSystemScore";

		public static readonly StaticString RequiredHackingProgress = "RequiredHackingProgress";

		/// <summary>
		/// These two texts are repeated exactly in HackingProgram.
		/// </summary>
		public static readonly StaticString HackingSpeedMultiplierForSelf = "HackingSpeedMultiplierForSelf";

		public static readonly StaticString HackingSpeedMultiplierForOthers = "HackingSpeedMultiplierForOthers";

		public static readonly StaticString HackingOperationOutcomeDefenseLevel = "HackingOperationOutcomeDefenseLevel";

		public static readonly StaticString PreventsBackdoorsPastThisNode = "PreventsBackdoorsPastThisNode";

		public static readonly StaticString IsBlackedOut = "IsBlackedOut";

		public static readonly StaticString AntiVisionStrength = "AntiVisionStrength";

		/// <summary>
		/// This joins HackingOperationBackdoor's HackingSpeedMultiplierFromBackdoor and
		/// TimeBubble's HackingSpeedMultiplierFromTimeBubble as one of three From* variants with
		/// distinct texts.
		/// </summary>
		public static readonly StaticString HackingSpeedMultiplierFromGhostSystem = "HackingSpeedMultiplierFromGhostSystem";

		public static readonly StaticString SeesTraitors = "SeesTraitors";

		public static readonly StaticString IsHiddenSystem = "IsHiddenSystem";

		/// <summary>
		/// The attacking-allies and defending-allies bonus texts differ only in that word.
		/// </summary>
		public static readonly StaticString GroundBattleManpowerLimitBonusForAttackingAllies = "GroundBattleManpowerLimitBonusForAttackingAllies";

		public static readonly StaticString GroundBattleManpowerLimitBonusForDefendingAllies = "GroundBattleManpowerLimitBonusForDefendingAllies";

		public static readonly StaticString UmbralChoirHomeSystemPower = "UmbralChoirHomeSystemPower";

		/// <summary>
		/// "CanBeConverted" is distinct from Empire's CanConvertSystem and CanAutoConvertSystem.
		/// </summary>
		public static readonly StaticString CanBeConverted = "CanBeConverted";
	}

	/// <summary>
	/// Five keys. Two follow the TurnsBeforeAutomatedShipRequest stem (plain and Net), and three
	/// follow the SystemOutpostMigrationGrowth stem (plain, Net and Stock).
	/// </summary>
	public static class OutpostMigrationFlux
	{
		public static readonly StaticString TurnsBeforeAutomatedShipRequest = "TurnsBeforeAutomatedShipRequest";

		public static readonly StaticString NetTurnsBeforeAutomatedShipRequest = "NetTurnsBeforeAutomatedShipRequest";

		public static readonly StaticString NetSystemOutpostMigrationGrowth = "NetSystemOutpostMigrationGrowth";

		public static readonly StaticString SystemOutpostMigrationGrowth = "SystemOutpostMigrationGrowth";

		public static readonly StaticString SystemOutpostMigrationGrowthStock = "SystemOutpostMigrationGrowthStock";
	}

	/// <summary>
	/// Planet keys. The resource texts come in layers, each marked by a word after "Planet": plain,
	/// Initial, Raw, Raw…FromMiningProbes, Population and Outpost, each over Food, Industry, Dust,
	/// Science and Prestige. The Growth/Production/Money/Research/EmpirePoint stems appear once.
	/// </summary>
	public static class Planet
	{
		public static readonly StaticString Population = "Population";

		public static readonly StaticString MaximumPopulation = "MaximumPopulation";

		/// <summary>
		/// BaseMaximumPopulation and RawMaximumPopulation are separate texts from the
		/// MaximumPopulation shared with StarSystem.
		/// </summary>
		public static readonly StaticString BaseMaximumPopulation = "BaseMaximumPopulation";

		public static readonly StaticString RawMaximumPopulation = "RawMaximumPopulation";

		public static readonly StaticString ColonizedModifier = "ColonizedModifier";

		/// <summary>
		/// OverPopulationMalus and PopulationPercentForOverPopulation differ from
		/// StarSystem.OverPopulationPenaltiesReduction.
		/// </summary>
		public static readonly StaticString OverPopulationMalus = "OverPopulationMalus";

		public static readonly StaticString PopulationPercentForOverPopulation = "PopulationPercentForOverPopulation";

		public static readonly StaticString PlanetFood = "PlanetFood";

		public static readonly StaticString PlanetIndustry = "PlanetIndustry";

		public static readonly StaticString PlanetDust = "PlanetDust";

		public static readonly StaticString PlanetScience = "PlanetScience";

		public static readonly StaticString PlanetPrestige = "PlanetPrestige";

		public static readonly StaticString PlanetInitialFood = "PlanetInitialFood";

		public static readonly StaticString PlanetInitialIndustry = "PlanetInitialIndustry";

		public static readonly StaticString PlanetInitialDust = "PlanetInitialDust";

		public static readonly StaticString PlanetInitialScience = "PlanetInitialScience";

		public static readonly StaticString PlanetInitialPrestige = "PlanetInitialPrestige";

		public static readonly StaticString Happiness = "Happiness";

		/// <summary>
		/// This puts "Raw" after its stem, while the resource texts put it before (PlanetRawFood).
		/// A search for "PlanetRaw" does not find it.
		/// </summary>
		public static readonly StaticString HappinessRaw = "HappinessRaw";

		public static readonly StaticString PlanetRawFood = "PlanetRawFood";

		public static readonly StaticString PlanetRawIndustry = "PlanetRawIndustry";

		public static readonly StaticString PlanetRawDust = "PlanetRawDust";

		public static readonly StaticString PlanetRawScience = "PlanetRawScience";

		public static readonly StaticString PlanetRawPrestige = "PlanetRawPrestige";

		/// <summary>
		/// The mining probe layer puts "FromMiningProbes" at the end of each Raw text, so
		/// "PlanetRawFood" is a prefix of "PlanetRawFoodFromMiningProbes".
		/// </summary>
		public static readonly StaticString PlanetRawFoodFromMiningProbes = "PlanetRawFoodFromMiningProbes";

		public static readonly StaticString PlanetRawIndustryFromMiningProbes = "PlanetRawIndustryFromMiningProbes";

		public static readonly StaticString PlanetRawDustFromMiningProbes = "PlanetRawDustFromMiningProbes";

		public static readonly StaticString PlanetRawScienceFromMiningProbes = "PlanetRawScienceFromMiningProbes";

		public static readonly StaticString PlanetRawPrestigeFromMiningProbes = "PlanetRawPrestigeFromMiningProbes";

		/// <summary>
		/// This flag text shares the "FromMiningProbes" suffix without a resource stem.
		/// </summary>
		public static readonly StaticString PlanetHasBonusesFromMiningProbes = "PlanetHasBonusesFromMiningProbes";

		public static readonly StaticString PlanetPopulationFood = "PlanetPopulationFood";

		public static readonly StaticString PlanetPopulationIndustry = "PlanetPopulationIndustry";

		public static readonly StaticString PlanetPopulationDust = "PlanetPopulationDust";

		public static readonly StaticString PlanetPopulationScience = "PlanetPopulationScience";

		public static readonly StaticString PlanetPopulationPrestige = "PlanetPopulationPrestige";

		public static readonly StaticString PlanetGrowth = "PlanetGrowth";

		public static readonly StaticString PlanetProduction = "PlanetProduction";

		public static readonly StaticString PlanetMoney = "PlanetMoney";

		public static readonly StaticString PlanetResearch = "PlanetResearch";

		public static readonly StaticString PlanetEmpirePoint = "PlanetEmpirePoint";

		public static readonly StaticString PlanetOutpostFood = "PlanetOutpostFood";

		public static readonly StaticString PlanetOutpostIndustry = "PlanetOutpostIndustry";

		public static readonly StaticString PlanetOutpostDust = "PlanetOutpostDust";

		public static readonly StaticString PlanetOutpostScience = "PlanetOutpostScience";

		public static readonly StaticString PlanetOutpostPrestige = "PlanetOutpostPrestige";

		public static readonly StaticString ResourceBonus = "ResourceBonus";

		/// <summary>
		/// The depletion texts are Points, Max and three PerTurn variants: plain, FromFleets and
		/// FromMiningProbe. The last uses singular "Probe", unlike the plural in the Raw texts.
		/// </summary>
		public static readonly StaticString PlanetDepletionPoints = "PlanetDepletionPoints";

		public static readonly StaticString PlanetDepletionMax = "PlanetDepletionMax";

		public static readonly StaticString PlanetDepletionPerTurn = "PlanetDepletionPerTurn";

		public static readonly StaticString PlanetDepletionPerTurnFromFleets = "PlanetDepletionPerTurnFromFleets";

		public static readonly StaticString PlanetDepletionPerTurnFromMiningProbe = "PlanetDepletionPerTurnFromMiningProbe";

		/// <summary>
		/// ShipModule_Destruction and HackingOperationBackdoor carry this same text.
		/// </summary>
		public static readonly StaticString TurnsBeforeDestruction = "TurnsBeforeDestruction";

		public static readonly StaticString Guardians = "Guardians";

		/// <summary>
		/// A plain-string template. Filling {0} with a level number gives, for example,
		/// "CuriositiesLevel2Count" for 2.
		/// </summary>
		public static readonly string CuriosityCountFormat = "CuriositiesLevel{0}Count";

		public static readonly StaticString PlanetIsDestroyed = "PlanetIsDestroyed";
	}

	/// <summary>
	/// This group holds no key with the bare text "Population"; that text lives in Empire,
	/// StarSystem and Planet. The Bonus* texts here use the Food/Industry/Dust/Science/Prestige
	/// stems.
	/// </summary>
	public static class Population
	{
		/// <summary>
		/// PopulationScoreStock pairs with NetPopulationScore by the Stock/Net pattern.
		/// </summary>
		public static readonly StaticString PopulationCount = "PopulationCount";

		public static readonly StaticString PopulationScoreStock = "PopulationScoreStock";

		public static readonly StaticString NetPopulationScore = "NetPopulationScore";

		public static readonly StaticString BonusPopulationFood = "BonusPopulationFood";

		public static readonly StaticString BonusPopulationIndustry = "BonusPopulationIndustry";

		public static readonly StaticString BonusPopulationDust = "BonusPopulationDust";

		public static readonly StaticString BonusPopulationScience = "BonusPopulationScience";

		public static readonly StaticString BonusPopulationPrestige = "BonusPopulationPrestige";

		/// <summary>
		/// GrowthInputFromMigration and GrowthOutputFromMigration differ only in Input against
		/// Output.
		/// </summary>
		public static readonly StaticString GrowthInputFromMigration = "GrowthInputFromMigration";

		public static readonly StaticString GrowthOutputFromMigration = "GrowthOutputFromMigration";

		public static readonly StaticString CannotMigrate = "CannotMigrate";

		/// <summary>
		/// ShouldPopulationGrow and ShouldPopulationIncrease are two distinct texts.
		/// </summary>
		public static readonly StaticString ShouldPopulationGrow = "ShouldPopulationGrow";

		public static readonly StaticString ShouldPopulationIncrease = "ShouldPopulationIncrease";

		public static readonly StaticString PoliticsScoreDecayStep = "PoliticsScoreDecayStep";

		public static readonly StaticString CanBeBoosted = "CanBeBoosted";
	}

	/// <summary>
	/// Ship keys. Several texts repeat exactly in ShipSection, ShipModule, Garrison, Fleet and
	/// Hero, among them Health, MaximumHealth, Shield, Strength, CommandPoints, MilitaryPower and
	/// Experience.
	/// </summary>
	public static class Ship
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString FlatHealthRegeneration = "FlatHealthRegeneration";

		public static readonly StaticString HealthRegenerationRatio = "HealthRegenerationRatio";

		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		public static readonly StaticString ShieldRadius = "ShieldRadius";

		public static readonly StaticString CommandPoints = "CommandPoints";

		/// <summary>
		/// MilitaryPower, RelativeMilitaryPower, MainRelativeMilitaryPower, OffensiveMilitaryPower,
		/// OffensiveMilitaryPowerForSimplifiedBattles and DefensiveMilitaryPower are six distinct
		/// texts. Citadel repeats the simplified-battles one.
		/// </summary>
		public static readonly StaticString MilitaryPower = "MilitaryPower";

		public static readonly StaticString RelativeMilitaryPower = "RelativeMilitaryPower";

		public static readonly StaticString MainRelativeMilitaryPower = "MainRelativeMilitaryPower";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString OffensiveMilitaryPowerForSimplifiedBattles = "OffensiveMilitaryPowerForSimplifiedBattles";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";

		/// <summary>
		/// Movement and MaximumMovement repeat in Fleet. SpentMovement exists only here.
		/// </summary>
		public static readonly StaticString Movement = "Movement";

		public static readonly StaticString SpentMovement = "SpentMovement";

		public static readonly StaticString MaximumMovement = "MaximumMovement";

		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		public static readonly StaticString GarrisonMoneyUpkeep = "GarrisonMoneyUpkeep";

		/// <summary>
		/// Both this field and SlotMultiplierProperty on the next field hold the text "Multiplier".
		/// The names differ, but the values are equal text, so nothing in the value records which
		/// field supplied it.
		/// </summary>
		public static readonly StaticString SlotMultiplierType = "Multiplier";

		public static readonly StaticString SlotMultiplierProperty = "Multiplier";

		/// <summary>
		/// The ship manpower set mirrors the StarSystem and Citadel sets field for field.
		/// Fleet.ShipManpowerStock repeats the first text.
		/// </summary>
		public static readonly StaticString ShipManpowerStock = "ShipManpowerStock";

		public static readonly StaticString NetShipManpower = "NetShipManpower";

		public static readonly StaticString MaximumShipManpower = "MaximumShipManpower";

		public static readonly StaticString ShipManpowerRefillRate = "ShipManpowerRefillRate";

		public static readonly StaticString MaximumShipManpowerRefillRate = "MaximumShipManpowerRefillRate";

		/// <summary>
		/// This "Modifier" text is distinct from the CriticalHitChance in the weapon groups and
		/// from the squadron CriticalAttackChance.
		/// </summary>
		public static readonly StaticString CriticalHitChanceModifier = "CriticalHitChanceModifier";

		public static readonly StaticString Evasion = "Evasion";

		/// <summary>
		/// Strength, AttackStrength and DefenseStrength repeat in ShipModule and Garrison.
		/// </summary>
		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		/// <summary>
		/// Experience, ExperiencePerTurn, NextLevelRequestedExperience and Level repeat in Hero.
		/// Level also repeats in TradingCompany. ExperienceReward exists only here.
		/// </summary>
		public static readonly StaticString Experience = "Experience";

		public static readonly StaticString NextLevelRequestedExperience = "NextLevelRequestedExperience";

		public static readonly StaticString ExperienceReward = "ExperienceReward";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";

		public static readonly StaticString Level = "Level";

		/// <summary>
		/// There are three Maximum/Stock pairs for plain, mining and detection probes. Fleet
		/// repeats all three Maximum texts, while ShipModule_Support has Net texts only for plain
		/// and mining probes.
		/// </summary>
		public static readonly StaticString MaximumShipProbeStock = "MaximumShipProbeStock";

		public static readonly StaticString ShipProbeStock = "ShipProbeStock";

		public static readonly StaticString MaximumShipMiningProbeStock = "MaximumShipMiningProbeStock";

		public static readonly StaticString ShipMiningProbeStock = "ShipMiningProbeStock";

		public static readonly StaticString MaximumShipDetectionProbeStock = "MaximumShipDetectionProbeStock";

		public static readonly StaticString ShipDetectionProbeStock = "ShipDetectionProbeStock";

		public static readonly StaticString VisualImportanceScore = "VisualImportanceScore";

		public static readonly StaticString ShipHullIndex = "ShipHullIndex";

		/// <summary>
		/// The DamagePerSecond texts split by weapon kind (Kinetic, Missile, Laser, Beam) and,
		/// further down, by range (Long, Medium, Short). ShipModule_Weapon repeats the bare text.
		/// </summary>
		public static readonly StaticString DamagePerSecond = "DamagePerSecond";

		public static readonly StaticString TradeValue = "TradeValue";

		public static readonly StaticString IndustryCost = "IndustryCost";

		/// <summary>
		/// Fleet repeats both AutomatedShip texts.
		/// </summary>
		public static readonly StaticString AutomatedShipGrowthStock = "AutomatedShipGrowthStock";

		public static readonly StaticString AutomatedShipPopulationCount = "AutomatedShipPopulationCount";

		public static readonly StaticString DamagePerSecondKinetic = "DamagePerSecondKinetic";

		public static readonly StaticString DamagePerSecondMissile = "DamagePerSecondMissile";

		public static readonly StaticString DamagePerSecondLaser = "DamagePerSecondLaser";

		public static readonly StaticString DamagePerSecondBeam = "DamagePerSecondBeam";

		/// <summary>
		/// The fighter and bomber texts come in Squadron, Units, Initial and Destroyed versions,
		/// each in a Fighter and a Bomber form.
		/// </summary>
		public static readonly StaticString SquadronFighterCount = "SquadronFighterCount";

		public static readonly StaticString SquadronBomberCount = "SquadronBomberCount";

		public static readonly StaticString FighterUnitsCount = "FighterUnitsCount";

		public static readonly StaticString BomberUnitsCount = "BomberUnitsCount";

		public static readonly StaticString InitialFightersCount = "InitialFightersCount";

		public static readonly StaticString InitialBombersCount = "InitialBombersCount";

		public static readonly StaticString DestroyedFightersCount = "DestroyedFightersCount";

		public static readonly StaticString DestroyedBombersCount = "DestroyedBombersCount";

		public static readonly StaticString HullWeakness = "HullWeakness";

		/// <summary>
		/// "ShipHealth" and "Health" are two different texts in this same class.
		/// </summary>
		public static readonly StaticString ShipHealth = "ShipHealth";

		/// <summary>
		/// The absorption texts match the suffixes of EncounterShip's DamageApplied and
		/// DamageReceived AbsorbedByShield and AbsorbedByHullPlating texts only in part:
		/// "HullPlatingAbsorption" against "AbsorbedByHullPlating".
		/// </summary>
		public static readonly StaticString HullPlatingAbsorption = "HullPlatingAbsorption";

		public static readonly StaticString ShieldAbsorption = "ShieldAbsorption";

		public static readonly StaticString DamagePerSecondLong = "DamagePerSecondLong";

		public static readonly StaticString DamagePerSecondMedium = "DamagePerSecondMedium";

		public static readonly StaticString DamagePerSecondShort = "DamagePerSecondShort";

		public static readonly StaticString PreventsEnemyRetreat = "PreventsEnemyRetreat";

		/// <summary>
		/// TurnsSinceObliteratorShot, ObliteratorShotsThisTurn and
		/// TurnsBeforeNextFreeObliteratorShot are three separate counters by text.
		/// </summary>
		public static readonly StaticString TurnsSinceObliteratorShot = "TurnsSinceObliteratorShot";

		public static readonly StaticString ObliteratorShotsThisTurn = "ObliteratorShotsThisTurn";

		public static readonly StaticString TurnsBeforeNextFreeObliteratorShot = "TurnsBeforeNextFreeObliteratorShot";

		/// <summary>
		/// TurnsBeforeIonWaveIsAvailable pairs with its Net form on the next field.
		/// </summary>
		public static readonly StaticString TurnsBeforeIonWaveIsAvailable = "TurnsBeforeIonWaveIsAvailable";

		public static readonly StaticString NetTurnsBeforeIonWaveIsAvailable = "NetTurnsBeforeIonWaveIsAvailable";

		/// <summary>
		/// ManpowerDamageOverTime and its Defense form share a prefix.
		/// </summary>
		public static readonly StaticString ManpowerDamageOverTime = "ManpowerDamageOverTime";

		public static readonly StaticString ManpowerDamageOverTimeDefense = "ManpowerDamageOverTimeDefense";

		/// <summary>
		/// The two Shown* multipliers are separate from MilitaryPower and Health themselves.
		/// </summary>
		public static readonly StaticString ShownMilitaryPowerMultiplier = "ShownMilitaryPowerMultiplier";

		public static readonly StaticString ShownHealthMultiplier = "ShownHealthMultiplier";

		public static readonly StaticString ShipIsKamikaze = "ShipIsKamikaze";

		public static readonly StaticString HonorGainMultiplier = "HonorGainMultiplier";

		/// <summary>
		/// Fleet.CannotFightUnlessDetached is a longer, distinct text.
		/// </summary>
		public static readonly StaticString CannotFight = "CannotFight";
	}

	/// <summary>
	/// Grouped under EncounterShip: eleven DestructionSequence texts, four GuiBattleCard texts
	/// repeated verbatim in EncounterModule_Squadron and Flotilla, and damage and shot tallies
	/// split into Applied or Sent against Received.
	/// </summary>
	public static class EncounterShip
	{
		public static readonly StaticString DestructionSequenceDuration = "DestructionSequenceDuration";

		/// <summary>
		/// Roll speed, horizontal drift and vertical drift each come as Min and Max texts. Nothing
		/// in this file relates a Min to its Max.
		/// </summary>
		public static readonly StaticString DestructionSequenceRollSpeedMin = "DestructionSequenceRollSpeedMin";

		public static readonly StaticString DestructionSequenceRollSpeedMax = "DestructionSequenceRollSpeedMax";

		public static readonly StaticString DestructionSequenceHorizontalDriftMin = "DestructionSequenceHorizontalDriftMin";

		public static readonly StaticString DestructionSequenceHorizontalDriftMax = "DestructionSequenceHorizontalDriftMax";

		public static readonly StaticString DestructionSequenceVerticalDriftMin = "DestructionSequenceVerticalDriftMin";

		public static readonly StaticString DestructionSequenceVerticalDriftMax = "DestructionSequenceVerticalDriftMax";

		public static readonly StaticString DestructionSequenceFinalSpeed = "DestructionSequenceFinalSpeed";

		/// <summary>
		/// The three damping durations cover Speed, Drift and Facing, each a separate text.
		/// </summary>
		public static readonly StaticString DestructionSequenceSpeedDampingDuration = "DestructionSequenceSpeedDampingDuration";

		public static readonly StaticString DestructionSequenceDriftDampingDuration = "DestructionSequenceDriftDampingDuration";

		public static readonly StaticString DestructionSequenceFacingDampingDuration = "DestructionSequenceFacingDampingDuration";

		public static readonly StaticString VisualWeight = "VisualWeight";

		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";

		/// <summary>
		/// DamageApplied and its two Absorbed variants repeat in Flotilla. DamageReceived repeats
		/// in EncounterShipSection.
		/// </summary>
		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString DamageAppliedAbsorbedByShield = "DamageAppliedAbsorbedByShield";

		public static readonly StaticString DamageAppliedAbsorbedByHullPlating = "DamageAppliedAbsorbedByHullPlating";

		public static readonly StaticString DamageReceived = "DamageReceived";

		public static readonly StaticString DamageReceivedAbsorbedByShield = "DamageReceivedAbsorbedByShield";

		public static readonly StaticString DamageReceivedAbsorbedByHullPlating = "DamageReceivedAbsorbedByHullPlating";

		/// <summary>
		/// TotalShotSent and TotalHitSent repeat in Flotilla. The Received pair exists only here.
		/// </summary>
		public static readonly StaticString TotalShotSent = "TotalShotSent";

		public static readonly StaticString TotalHitSent = "TotalHitSent";

		public static readonly StaticString TotalShotReceived = "TotalShotReceived";

		public static readonly StaticString TotalHitReceived = "TotalHitReceived";

		public static readonly StaticString ActiveBoardingPodCount = "ActiveBoardingPodCount";

		public static readonly StaticString ShipHasKamikazed = "ShipHasKamikazed";

		public static readonly StaticString CannotBeTargeted = "CannotBeTargeted";

		/// <summary>
		/// Fleet.IsInvisible carries the same text.
		/// </summary>
		public static readonly StaticString IsInvisible = "IsInvisible";
	}

	/// <summary>
	/// All five texts here also appear in Ship.
	/// </summary>
	public static class ShipSection
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		public static readonly StaticString ShieldRadius = "ShieldRadius";
	}

	/// <summary>
	/// DamageReceived repeats EncounterShip's text. DamageReceivedCritical exists only here.
	/// </summary>
	public static class EncounterShipSection
	{
		public static readonly StaticString DamageReceived = "DamageReceived";

		public static readonly StaticString DamageReceivedCritical = "DamageReceivedCritical";
	}

	/// <summary>
	/// Every text here also appears in Ship.
	/// </summary>
	public static class ShipModule
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";
	}

	/// <summary>
	/// This group shares Cooldown, ShotsCountPerSalvo, ShootingDuration, PreparationDuration, both
	/// factor texts, CriticalHitChance and Accuracy with CitadelModule_Weapon. ProjectileSpeed,
	/// DamagePerSecond and the three range penalties appear only here, while ShootTravelTime
	/// appears only in the citadel group.
	/// </summary>
	public static class ShipModule_Weapon
	{
		public static readonly StaticString Cooldown = "Cooldown";

		public static readonly StaticString ShotsCountPerSalvo = "ShotsCountPerSalvo";

		public static readonly StaticString ShootingDuration = "ShootingDuration";

		public static readonly StaticString PreparationDuration = "PreparationDuration";

		/// <summary>
		/// PreparationDurationFactorMin and PreparationDurationFactorMax are separate texts, and
		/// nothing here orders one below the other.
		/// </summary>
		public static readonly StaticString PreparationDurationFactorMin = "PreparationDurationFactorMin";

		public static readonly StaticString PreparationDurationFactorMax = "PreparationDurationFactorMax";

		public static readonly StaticString ProjectileSpeed = "ProjectileSpeed";

		public static readonly StaticString CriticalHitChance = "CriticalHitChance";

		public static readonly StaticString Accuracy = "Accuracy";

		public static readonly StaticString DamagePerSecond = "DamagePerSecond";

		/// <summary>
		/// The range penalty words Long, Medium and Short match the suffixes of Ship's
		/// DamagePerSecondLong, DamagePerSecondMedium and DamagePerSecondShort.
		/// </summary>
		public static readonly StaticString LongRangePenalty = "LongRangePenalty";

		public static readonly StaticString MediumRangePenalty = "MediumRangePenalty";

		public static readonly StaticString ShortRangePenalty = "ShortRangePenalty";

		/// <summary>
		/// The field names drop the "Weapon" prefix that the texts carry: "WeaponTypePhysical" and
		/// "WeaponTypeEnergy".
		/// </summary>
		public static readonly StaticString TypePhysical = "WeaponTypePhysical";

		public static readonly StaticString TypeEnergy = "WeaponTypeEnergy";
	}

	/// <summary>
	/// TotalShot and TotalHit here have no Sent or Received suffix, so they are distinct from the
	/// EncounterShip and Flotilla texts.
	/// </summary>
	public static class EncounterModule_Weapon
	{
		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString TotalShot = "TotalShot";

		public static readonly StaticString TotalHit = "TotalHit";

		public static readonly StaticString CanAttack = "CanAttack";
	}

	public static class ShipModule_Defense
	{
		public static readonly StaticString DefenseCore = "DefenseCore";
	}

	/// <summary>
	/// There are Net texts for plain and mining probes only. No NetShipDetectionProbe text appears.
	/// </summary>
	public static class ShipModule_Support
	{
		public static readonly StaticString NetShipProbe = "NetShipProbe";

		public static readonly StaticString NetShipMiningProbe = "NetShipMiningProbe";
	}

	/// <summary>
	/// TurnsBeforeDestruction repeats in Planet and HackingOperationBackdoor.
	/// </summary>
	public static class ShipModule_Destruction
	{
		public static readonly StaticString TurnsBeforeDestruction = "TurnsBeforeDestruction";

		public static readonly StaticString StartChargeTurn = "StartChargeTurn";
	}

	/// <summary>
	/// Health, MaximumHealth, RemainingUnitsCount and ShootingDuration repeat texts from other
	/// groups. CriticalAttackChance differs from CriticalHitChance and CriticalHitChanceModifier.
	/// </summary>
	public static class ShipModule_Squadron
	{
		public static readonly StaticString Speed = "Speed";

		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString BaseUnitsCount = "BaseUnitsCount";

		public static readonly StaticString RemainingUnitsCount = "RemainingUnitsCount";

		public static readonly StaticString CriticalAttackChance = "CriticalAttackChance";

		public static readonly StaticString DodgeChance = "DodgeChance";

		/// <summary>
		/// ProjectilesFlyingDuration and ProjectilesCount use plural "Projectiles", unlike
		/// ShipModule_Weapon's ProjectileSpeed.
		/// </summary>
		public static readonly StaticString ProjectilesFlyingDuration = "ProjectilesFlyingDuration";

		public static readonly StaticString ProjectilesCount = "ProjectilesCount";

		public static readonly StaticString ShootingDuration = "ShootingDuration";

		/// <summary>
		/// Assault and Duel each have a Sequence and an Attack duration. Chase has only a Sequence
		/// duration.
		/// </summary>
		public static readonly StaticString AssaultSequenceDuration = "AssaultSequenceDuration";

		public static readonly StaticString AssaultAttackDuration = "AssaultAttackDuration";

		public static readonly StaticString DuelSequenceDuration = "DuelSequenceDuration";

		public static readonly StaticString DuelAttackDuration = "DuelAttackDuration";

		public static readonly StaticString ChaseSequenceDuration = "ChaseSequenceDuration";
	}

	/// <summary>
	/// The four GuiBattleCard texts repeat EncounterShip and Flotilla exactly. RemainingUnitsCount
	/// repeats ShipModule_Squadron.
	/// </summary>
	public static class EncounterModule_Squadron
	{
		/// <summary>
		/// LastAttackCriticalAttack pairs by name with
		/// EncounterTarget.LastSquadronAttackCriticalDodge, but the two texts differ.
		/// </summary>
		public static readonly StaticString LastAttackOverallDamage = "LastAttackOverallDamage";

		public static readonly StaticString LastAttackCriticalAttack = "LastAttackCriticalAttack";

		public static readonly StaticString HealthRatio = "HealthRatio";

		public static readonly StaticString RemainingUnitsCount = "RemainingUnitsCount";

		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";
	}

	/// <summary>
	/// OffensiveMilitaryPowerForSimplifiedBattles repeats Ship's text. The five manpower texts
	/// mirror Ship and StarSystem, in a different order.
	/// </summary>
	public static class Citadel
	{
		public static readonly StaticString SpaceBattleCanFire = "SpaceBattleCanFire";

		public static readonly StaticString OffensiveMilitaryPowerForSimplifiedBattles = "OffensiveMilitaryPowerForSimplifiedBattles";

		public static readonly StaticString CitadelManpowerRefillRate = "CitadelManpowerRefillRate";

		public static readonly StaticString CitadelManpowerStock = "CitadelManpowerStock";

		public static readonly StaticString NetCitadelManpower = "NetCitadelManpower";

		public static readonly StaticString MaximumCitadelManpower = "MaximumCitadelManpower";

		public static readonly StaticString MaximumCitadelManpowerRefillRate = "MaximumCitadelManpowerRefillRate";
	}

	public static class CitadelModule_Weapon
	{
		public static readonly StaticString ShootTravelTime = "ShootTravelTime";

		public static readonly StaticString Cooldown = "Cooldown";

		public static readonly StaticString ShotsCountPerSalvo = "ShotsCountPerSalvo";

		public static readonly StaticString ShootingDuration = "ShootingDuration";

		public static readonly StaticString PreparationDuration = "PreparationDuration";

		public static readonly StaticString PreparationDurationFactorMin = "PreparationDurationFactorMin";

		public static readonly StaticString PreparationDurationFactorMax = "PreparationDurationFactorMax";

		public static readonly StaticString CriticalHitChance = "CriticalHitChance";

		public static readonly StaticString Accuracy = "Accuracy";
	}

	/// <summary>
	/// This group holds Salvo's three texts plus DestructionDuration.
	/// </summary>
	public static class Citadel_Salvo
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString EffectiveDamage = "EffectiveDamage";

		public static readonly StaticString DestructionDuration = "DestructionDuration";
	}

	public static class Salvo
	{
		public static readonly StaticString Health = "Health";

		public static readonly StaticString MaximumHealth = "MaximumHealth";

		public static readonly StaticString EffectiveDamage = "EffectiveDamage";
	}

	/// <summary>
	/// TargetersCount and EscortsCount are counts. LastSquadronAttackCriticalDodge relates by name
	/// to EncounterModule_Squadron's critical attack text.
	/// </summary>
	public static class EncounterTarget
	{
		public static readonly StaticString TargetersCount = "TargetersCount";

		public static readonly StaticString EscortsCount = "EscortsCount";

		public static readonly StaticString LastSquadronAttackCriticalDodge = "LastSquadronAttackCriticalDodge";
	}

	/// <summary>
	/// EncounterGroup. CommandPoints repeats Ship and Garrison. The flotilla count texts form a
	/// 2×2×2 grid: with or without "Opponent", "Effective" and "Reinforcement", each prefixed by
	/// "Initial".
	/// </summary>
	public static class EncounterGroup
	{
		public static readonly StaticString CommandPoints = "CommandPoints";

		public static readonly StaticString DestroyedCP = "DestroyedCP";

		public static readonly StaticString LostCP = "LostCP";

		/// <summary>
		/// The military power texts split by Initial against current and by Main against
		/// Reinforcement. Each current value also has a RelativeDelta text.
		/// </summary>
		public static readonly StaticString InitialMainMilitaryPower = "InitialMainMilitaryPower";

		public static readonly StaticString InitialReinforcementMilitaryPower = "InitialReinforcementMilitaryPower";

		public static readonly StaticString MainMilitaryPower = "MainMilitaryPower";

		public static readonly StaticString ReinforcementMilitaryPower = "ReinforcementMilitaryPower";

		public static readonly StaticString MainMilitaryPowerRelativeDelta = "MainMilitaryPowerRelativeDelta";

		public static readonly StaticString ReinforcementMilitaryPowerRelativeDelta = "ReinforcementMilitaryPowerRelativeDelta";

		public static readonly StaticString MyHeroesCount = "MyHeroesCount";

		public static readonly StaticString EnemyHeroesKilledCount = "EnemyHeroesKilledCount";

		public static readonly StaticString VictoryLevel = "VictoryLevel";

		/// <summary>
		/// Within the grid, "Opponent" comes before "Effective", which comes before
		/// "Reinforcement". For example, the opponent's effective reinforcement count is
		/// "InitialOpponentEffectiveReinforcementFlotillasCount".
		/// </summary>
		public static readonly StaticString InitialFlotillasCount = "InitialFlotillasCount";

		public static readonly StaticString InitialEffectiveFlotillasCount = "InitialEffectiveFlotillasCount";

		public static readonly StaticString InitialReinforcementFlotillasCount = "InitialReinforcementFlotillasCount";

		public static readonly StaticString InitialEffectiveReinforcementFlotillasCount = "InitialEffectiveReinforcementFlotillasCount";

		public static readonly StaticString InitialOpponentFlotillasCount = "InitialOpponentFlotillasCount";

		public static readonly StaticString InitialOpponentEffectiveFlotillasCount = "InitialOpponentEffectiveFlotillasCount";

		public static readonly StaticString InitialOpponentReinforcementFlotillasCount = "InitialOpponentReinforcementFlotillasCount";

		public static readonly StaticString InitialOpponentEffectiveReinforcementFlotillasCount = "InitialOpponentEffectiveReinforcementFlotillasCount";

		public static readonly StaticString MoraleBonus = "MoraleBonus";

		/// <summary>
		/// The offensive and defensive stance ratios differ only in that word.
		/// </summary>
		public static readonly StaticString FightersWithOffensiveStanceRatio = "FightersWithOffensiveStanceRatio";

		public static readonly StaticString FightersWithDefensiveStanceRatio = "FightersWithDefensiveStanceRatio";

		public static readonly StaticString VisionStrength = "VisionStrength";
	}

	public static class EncounterFlotilla
	{
		public static readonly StaticString OptimalRangeIndex = "OptimalRangeIndex";
	}

	/// <summary>
	/// Every text here except ActionPointStock and ExperienceAtShipCreation repeats one in Ship.
	/// </summary>
	public static class Garrison
	{
		public static readonly StaticString CommandPoints = "CommandPoints";

		public static readonly StaticString MilitaryPower = "MilitaryPower";

		public static readonly StaticString OffensiveMilitaryPower = "OffensiveMilitaryPower";

		public static readonly StaticString DefensiveMilitaryPower = "DefensiveMilitaryPower";

		public static readonly StaticString GarrisonMoneyUpkeep = "GarrisonMoneyUpkeep";

		public static readonly StaticString ActionPointStock = "ActionPointStock";

		public static readonly StaticString Strength = "Strength";

		public static readonly StaticString AttackStrength = "AttackStrength";

		public static readonly StaticString DefenseStrength = "DefenseStrength";

		public static readonly StaticString ExperienceAtShipCreation = "ExperienceAtShipCreation";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";
	}

	/// <summary>
	/// Fleet keys. Many texts repeat from Ship (Movement, MaximumMovement, VisionRange,
	/// FogOfWarRange, the probe maximums, AutomatedShip texts, ShipManpowerStock) and from Empire
	/// (MaximumCommandPoints, ExpeditionPower).
	/// </summary>
	public static class Fleet
	{
		public static readonly StaticString MaximumCommandPoints = "MaximumCommandPoints";

		public static readonly StaticString MaximumMovement = "MaximumMovement";

		public static readonly StaticString Movement = "Movement";

		/// <summary>
		/// Empire has each of these four texts with a "Base" prefix.
		/// </summary>
		public static readonly StaticString WarpSpeed = "WarpSpeed";

		public static readonly StaticString FreeMovementSpeed = "FreeMovementSpeed";

		public static readonly StaticString WormholeSpeed = "WormholeSpeed";

		public static readonly StaticString PortalMaximumCost = "PortalMaximumCost";

		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		public static readonly StaticString ExpeditionPower = "ExpeditionPower";

		public static readonly StaticString ActionPoints = "ActionPoints";

		public static readonly StaticString MaximumShipProbeStock = "MaximumShipProbeStock";

		public static readonly StaticString MaximumShipMiningProbeStock = "MaximumShipMiningProbeStock";

		/// <summary>
		/// SiegePower differs from StarSystem.OrbitingSiegePower, and TradingRouteBlockadePower
		/// differs from Empire.TradingRouteBlockadePowerMultiplier.
		/// </summary>
		public static readonly StaticString SiegePower = "SiegePower";

		public static readonly StaticString TradingRouteBlockadePower = "TradingRouteBlockadePower";

		public static readonly StaticString NetLifeforce = "NetLifeforce";

		public static readonly StaticString ScaleMultiplier = "ScaleMultiplier";

		public static readonly StaticString AutomatedFleetMoneyGainOnDestruction = "AutomatedFleetMoneyGainOnDestruction";

		public static readonly StaticString AutomatedShipGrowthStock = "AutomatedShipGrowthStock";

		public static readonly StaticString AutomatedShipPopulationCount = "AutomatedShipPopulationCount";

		/// <summary>
		/// This is the increasing counterpart of Empire.RootingDecreasePerTurn by name, in a
		/// different group.
		/// </summary>
		public static readonly StaticString RootingIncreasePerTurn = "RootingIncreasePerTurn";

		public static readonly StaticString ShipManpowerStock = "ShipManpowerStock";

		public static readonly StaticString AdditionalGroundBattleManpowerLimit = "AdditionalGroundBattleManpowerLimit";

		public static readonly StaticString FleetMaximumHealth = "FleetMaximumHealth";

		/// <summary>
		/// The three HasBonusesFrom* texts end in Orbit, DestroyedPlanets and Depletion.
		/// </summary>
		public static readonly StaticString HasBonusesFromOrbit = "HasBonusesFromOrbit";

		public static readonly StaticString HasBonusesFromDestroyedPlanets = "HasBonusesFromDestroyedPlanets";

		public static readonly StaticString HasBonusesFromDepletion = "HasBonusesFromDepletion";

		/// <summary>
		/// MiningProbeDepositValueMultiplier and MiningProbePlanetStatsMultiplier are the
		/// MiningProbe group's texts with "MiningProbe" in front, so they never collide.
		/// </summary>
		public static readonly StaticString MiningProbeLifetime = "MiningProbeLifetime";

		public static readonly StaticString MiningProbeDepositValueMultiplier = "MiningProbeDepositValueMultiplier";

		public static readonly StaticString MiningProbePlanetStatsMultiplier = "MiningProbePlanetStatsMultiplier";

		public static readonly StaticString MiningProbeDepletionPointsOnPlanet = "MiningProbeDepletionPointsOnPlanet";

		/// <summary>
		/// There are three Net*Production texts, for Terraformation, Restoration and
		/// AnomalyReduction.
		/// </summary>
		public static readonly StaticString NetTerraformationProduction = "NetTerraformationProduction";

		public static readonly StaticString NetRestorationProduction = "NetRestorationProduction";

		public static readonly StaticString NetAnomalyReductionProduction = "NetAnomalyReductionProduction";

		public static readonly StaticString SpecialNodeEffectMultiplier = "SpecialNodeEffectMultiplier";

		public static readonly StaticString HasEffectsOnOrbit = "HasEffectsOnOrbit";

		/// <summary>
		/// NetDepletionPointsOnOrbit and DepletionPointsInOrbit differ in both "Net" and "On"
		/// against "In".
		/// </summary>
		public static readonly StaticString NetDepletionPointsOnOrbit = "NetDepletionPointsOnOrbit";

		public static readonly StaticString DestroyedPlanetsInOrbit = "DestroyedPlanetsInOrbit";

		public static readonly StaticString DepletionPointsInOrbit = "DepletionPointsInOrbit";

		public static readonly StaticString ObliteratorProjectileSpeed = "ObliteratorProjectileSpeed";

		public static readonly StaticString HasHonorFleetBonuses = "HasHonorFleetBonuses";

		public static readonly StaticString HasVisibleHonorAction = "HasVisibleHonorAction";

		public static readonly StaticString CannotFightUnlessDetached = "CannotFightUnlessDetached";

		public static readonly StaticString CannotMove = "CannotMove";

		/// <summary>
		/// AntiVisionStrength repeats StarSystem's text. AntiVisionStrengthForModule exists only
		/// here.
		/// </summary>
		public static readonly StaticString AntiVisionStrength = "AntiVisionStrength";

		public static readonly StaticString AntiVisionStrengthForModule = "AntiVisionStrengthForModule";

		public static readonly StaticString VisionStrength = "VisionStrength";

		public static readonly StaticString MaximumShipDetectionProbeStock = "MaximumShipDetectionProbeStock";

		/// <summary>
		/// IsInvisible repeats EncounterShip. InvisibilityDetected is a separate text.
		/// </summary>
		public static readonly StaticString IsInvisible = "IsInvisible";

		public static readonly StaticString InvisibilityDetected = "InvisibilityDetected";
	}

	/// <summary>
	/// Flotilla keys. ShieldRadiusFactor differs from ShieldRadius in Ship. DamageApplied splits by
	/// source (Railgun, Kinetic, Missile, Laser, Beam, Fighter, Bomber, AOE); Railgun has no
	/// DamagePerSecond counterpart in Ship.
	/// </summary>
	public static class Flotilla
	{
		public static readonly StaticString Shield = "Shield";

		public static readonly StaticString MaximumShield = "MaximumShield";

		public static readonly StaticString ShieldRadiusFactor = "ShieldRadiusFactor";

		public static readonly StaticString DamageApplied = "DamageApplied";

		public static readonly StaticString DamageAppliedByRailgun = "DamageAppliedByRailgun";

		public static readonly StaticString DamageAppliedByKinetic = "DamageAppliedByKinetic";

		public static readonly StaticString DamageAppliedByMissile = "DamageAppliedByMissile";

		public static readonly StaticString DamageAppliedByLaser = "DamageAppliedByLaser";

		public static readonly StaticString DamageAppliedByBeam = "DamageAppliedByBeam";

		public static readonly StaticString DamageAppliedAbsorbedByShield = "DamageAppliedAbsorbedByShield";

		public static readonly StaticString DamageAppliedAbsorbedByHullPlating = "DamageAppliedAbsorbedByHullPlating";

		public static readonly StaticString DamageAppliedByFighter = "DamageAppliedByFighter";

		public static readonly StaticString DamageAppliedByBomber = "DamageAppliedByBomber";

		public static readonly StaticString DamageAppliedByAOE = "DamageAppliedByAOE";

		public static readonly StaticString TotalShotSent = "TotalShotSent";

		public static readonly StaticString TotalHitSent = "TotalHitSent";

		/// <summary>
		/// These four texts repeat EncounterShip and EncounterModule_Squadron exactly.
		/// </summary>
		public static readonly StaticString GuiBattleCardScaleFactor = "GuiBattleCardScaleFactor";

		public static readonly StaticString GuiBattleCardDistanceMin = "GuiBattleCardDistanceMin";

		public static readonly StaticString GuiBattleCardDistanceMax = "GuiBattleCardDistanceMax";

		public static readonly StaticString GuiBattleCardDistanceSimplified = "GuiBattleCardDistanceSimplified";
	}

	/// <summary>
	/// Senate keys, including six Rebellion rate and trigger texts and one plain-string template.
	/// </summary>
	public static class Senate
	{
		public static readonly StaticString TurnsBetweenElections = "TurnsBetweenElections";

		public static readonly StaticString ElectionCount = "ElectionCount";

		public static readonly StaticString TurnsBeforeSurvey = "TurnsBeforeSurvey";

		public static readonly StaticString CandidateChangePoliticsThresholdModifier = "CandidateChangePoliticsThresholdModifier";

		public static readonly StaticString CandidateElectionDeterministicRatio = "CandidateElectionDeterministicRatio";

		public static readonly StaticString AnarchyDuration = "AnarchyDuration";

		public static readonly StaticString NumberOfSenatorSlots = "NumberOfSenatorSlots";

		public static readonly StaticString UnlockedPoliticsCount = "UnlockedPoliticsCount";

		public static readonly StaticString NumberOfActiveLawSlots = "NumberOfActiveLawSlots";

		/// <summary>
		/// The Rebellion texts split by StarSystem against Empire and by Trigger, IncreasePerTurn
		/// and DecreasePerTurn. Empire also has DecreasePerSuppressionAction.
		/// </summary>
		public static readonly StaticString RebellionStarSystemTriggerValue = "RebellionStarSystemTriggerValue";

		public static readonly StaticString RebellionEmpireTriggerValue = "RebellionEmpireTriggerValue";

		public static readonly StaticString RebellionStarSystemIncreasePerTurn = "RebellionStarSystemIncreasePerTurn";

		public static readonly StaticString RebellionStarSystemDecreasePerTurn = "RebellionStarSystemDecreasePerTurn";

		public static readonly StaticString RebellionEmpireIncreasePerTurn = "RebellionEmpireIncreasePerTurn";

		public static readonly StaticString RebellionEmpireDecreasePerTurn = "RebellionEmpireDecreasePerTurn";

		public static readonly StaticString RebellionEmpireDecreasePerSuppressionAction = "RebellionEmpireDecreasePerSuppressionAction";

		public static readonly StaticString RebellionArmyMilitaryPowerPerPopulation = "RebellionArmyMilitaryPowerPerPopulation";

		/// <summary>
		/// The field names drop the underscore that both texts carry, as in
		/// "RebellionSuppressionAction_InvestManpowerCost".
		/// </summary>
		public static readonly StaticString RebellionSuppressionActionInvestManpowerCost = "RebellionSuppressionAction_InvestManpowerCost";

		public static readonly StaticString RebellionSuppressionActionInvestLuxuryCost = "RebellionSuppressionAction_InvestLuxuryCost";

		/// <summary>
		/// The field name says Experience, while the text says Election. This text equals
		/// PoliticsExperienceScore on the next field filled with "Politics00".
		/// </summary>
		public static readonly StaticString NeutralPoliticsExperienceScore = "Politics00ElectionScore";

		/// <summary>
		/// A plain-string template. string.Format(PoliticsExperienceScore, "Politics00") returns
		/// "Politics00ElectionScore", exactly the text of NeutralPoliticsExperienceScore above.
		/// </summary>
		public static readonly string PoliticsExperienceScore = "{0}ElectionScore";
	}

	public static class Senator
	{
		public static readonly StaticString Support = "Support";
	}

	/// <summary>
	/// EmpireMoneyUpkeep and EmpireEmpirePointUpkeep repeat Empire's texts.
	/// </summary>
	public static class Law
	{
		public static readonly StaticString CancelDurationReached = "CancelDurationReached";

		public static readonly StaticString PrerequisitesChecked = "PrerequisitesChecked";

		public static readonly StaticString EmpireMoneyUpkeep = "EmpireMoneyUpkeep";

		public static readonly StaticString EmpireEmpirePointUpkeep = "EmpireEmpirePointUpkeep";

		public static readonly StaticString ElapsedTurns = "ElapsedTurns";

		/// <summary>
		/// As with Senate, the field name says Experience and the text says Election:
		/// "PoliticsElectionScoreRequired".
		/// </summary>
		public static readonly StaticString PoliticsExperienceScoreRequired = "PoliticsElectionScoreRequired";
	}

	/// <summary>
	/// VisionRange and VisionStrength repeat DetectionProbe. Empire has "Probe"-prefixed versions
	/// of VisionRange and Speed.
	/// </summary>
	public static class Probe
	{
		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString Speed = "Speed";

		public static readonly StaticString FogOfWarRange = "FogOfWarRange";

		public static readonly StaticString VisionStrength = "VisionStrength";
	}

	/// <summary>
	/// These two texts appear in Fleet with a "MiningProbe" prefix.
	/// </summary>
	public static class MiningProbe
	{
		public static readonly StaticString DepositValueMultiplier = "DepositValueMultiplier";

		public static readonly StaticString PlanetStatsMultiplier = "PlanetStatsMultiplier";
	}

	/// <summary>
	/// Diplomacy keys. BasePressure has plain, My and Their forms, each with a Multiplier text,
	/// plus trend, value and friction texts.
	/// </summary>
	public static class Diplomacy
	{
		public static readonly StaticString BasePressure = "BasePressure";

		public static readonly StaticString BasePressureMultiplier = "BasePressureMultiplier";

		public static readonly StaticString MyBasePressure = "MyBasePressure";

		public static readonly StaticString MyBasePressureMultiplier = "MyBasePressureMultiplier";

		public static readonly StaticString TheirBasePressure = "TheirBasePressure";

		public static readonly StaticString TheirBasePressureMultiplier = "TheirBasePressureMultiplier";

		public static readonly StaticString PressureTrend = "PressureTrend";

		public static readonly StaticString PressureValue = "PressureValue";

		public static readonly StaticString SystemsUnderInfluence = "SystemsUnderInfluence";

		public static readonly StaticString SystemsBorderFrictionValue = "SystemsBorderFrictionValue";

		public static readonly StaticString ContextualDiplomacyPressureBonus = "ContextualDiplomacyPressureBonus";

		public static readonly StaticString CurrentRelationMultiplier = "CurrentRelationMultiplier";

		public static readonly StaticString CurrentEffectsBonus = "CurrentEffectsBonus";

		/// <summary>
		/// ForcedTruceLowThreshold and ForcedTruceHighThreshold say "Forced", while Empire's
		/// cooldown says "Force".
		/// </summary>
		public static readonly StaticString ForcedTruceLowThreshold = "ForcedTruceLowThreshold";

		public static readonly StaticString ForcedTruceHighThreshold = "ForcedTruceHighThreshold";

		public static readonly StaticString ScienceAgreementDuration = "ScienceAgreementDuration";

		/// <summary>
		/// There are six TurnsBefore*Allowed texts. The time bubbles one reads "AreAllowed" where
		/// the others read "IsAllowed".
		/// </summary>
		public static readonly StaticString TurnsBeforeNeighbourColonizationIsAllowed = "TurnsBeforeNeighbourColonizationIsAllowed";

		public static readonly StaticString TurnsBeforeAttackIsAllowed = "TurnsBeforeAttackIsAllowed";

		public static readonly StaticString TurnsBeforeLeechingIsAllowed = "TurnsBeforeLeechingIsAllowed";

		public static readonly StaticString TurnsBeforeTimeBubblesAreAllowed = "TurnsBeforeTimeBubblesAreAllowed";

		public static readonly StaticString TurnsBeforeRootingIsAllowed = "TurnsBeforeRootingIsAllowed";

		public static readonly StaticString TurnsBeforeHackIsAllowed = "TurnsBeforeHackIsAllowed";

		public static readonly StaticString InfluenceConversionGainMultiplier = "InfluenceConversionGainMultiplier";

		/// <summary>
		/// This repeats Empire.SeesAllFleets exactly.
		/// </summary>
		public static readonly StaticString SeesAllFleets = "SeesAllFleets";
	}

	/// <summary>
	/// Experience, ExperiencePerTurn, NextLevelRequestedExperience and Level repeat Ship's texts.
	/// Health repeats the Health of several groups.
	/// </summary>
	public static class Hero
	{
		public static readonly StaticString Experience = "Experience";

		public static readonly StaticString ExperiencePerTurn = "ExperiencePerTurn";

		public static readonly StaticString NextLevelRequestedExperience = "NextLevelRequestedExperience";

		public static readonly StaticString Level = "Level";

		public static readonly StaticString Upkeep = "Upkeep";

		public static readonly StaticString Health = "Health";

		public static readonly StaticString HealthPerTurn = "HealthPerTurn";

		/// <summary>
		/// AssignmentCooldown has BaseDuration and DecrementPerTurn texts.
		/// AssignmentLockdownDuration is a separate one.
		/// </summary>
		public static readonly StaticString AssignmentCooldown = "AssignmentCooldown";

		public static readonly StaticString AssignmentCooldownBaseDuration = "AssignmentCooldownBaseDuration";

		public static readonly StaticString AssignmentCooldownDecrementPerTurn = "AssignmentCooldownDecrementPerTurn";

		public static readonly StaticString CanBeAssignedOutOfTerritory = "CanBeAssignedOutOfTerritory";

		public static readonly StaticString AssignmentLockdownDuration = "AssignmentLockdownDuration";

		public static readonly StaticString SkillPoints = "SkillPoints";

		public static readonly StaticString SpecializationPoints = "SpecializationPoints";

		/// <summary>
		/// The four HeroMastery texts end in Wit, Labour, Command and Curiosity.
		/// </summary>
		public static readonly StaticString HeroMasteryWit = "HeroMasteryWit";

		public static readonly StaticString HeroMasteryLabour = "HeroMasteryLabour";

		public static readonly StaticString HeroMasteryCommand = "HeroMasteryCommand";

		public static readonly StaticString HeroMasteryCuriosity = "HeroMasteryCuriosity";

		public static readonly StaticString CanBeSold = "CanBeSold";
	}

	/// <summary>
	/// MothershipLevel pairs with MaximumMothershipLevel by the Maximum prefix. The population
	/// texts use "Maximum" too.
	/// </summary>
	public static class Mothership
	{
		public static readonly StaticString MothershipLevel = "MothershipLevel";

		public static readonly StaticString MaximumMothershipLevel = "MaximumMothershipLevel";

		public static readonly StaticString MaximumPopulationGrowthStock = "MaximumPopulationGrowthStock";

		public static readonly StaticString MaximumPopulationCountOnShip = "MaximumPopulationCountOnShip";

		public static readonly StaticString AttachmentPriority = "AttachmentPriority";
	}

	/// <summary>
	/// Both texts carry "Mothership". Empire.MothershipCount and StarSystem.WreckedMothershipCount
	/// are separate.
	/// </summary>
	public static class ExploitedStarSystem
	{
		public static readonly StaticString MaximumPopulationFromMothership = "MaximumPopulationFromMothership";

		public static readonly StaticString PopulationOnMothership = "PopulationOnMothership";
	}

	/// <summary>
	/// Level repeats Ship and Hero. BaseEfficiency, Efficiency and EfficiencyGain share a stem, as
	/// do BaseEmpireMoney and BaseEmpireResearch.
	/// </summary>
	public static class TradingCompany
	{
		public static readonly StaticString BaseEfficiency = "BaseEfficiency";

		public static readonly StaticString Efficiency = "Efficiency";

		public static readonly StaticString EfficiencyGain = "EfficiencyGain";

		public static readonly StaticString Level = "Level";

		public static readonly StaticString Power = "Power";

		public static readonly StaticString NumberOfTradingRoutes = "NumberOfTradingRoutes";

		public static readonly StaticString NumberOfExternalTradingRoutes = "NumberOfExternalTradingRoutes";

		/// <summary>
		/// This Experience/Threshold/PreviousThreshold shape mirrors Empire's TradingRoutesIncome
		/// accumulator and thresholds.
		/// </summary>
		public static readonly StaticString TradingRoutesExperience = "TradingRoutesExperience";

		public static readonly StaticString TradingRoutesExperienceThreshold = "TradingRoutesExperienceThreshold";

		public static readonly StaticString TradingRoutesPreviousExperienceThreshold = "TradingRoutesPreviousExperienceThreshold";

		public static readonly StaticString NumberOfImprovementsOfSubCategoryEfficiency = "NumberOfImprovementsOfSubCategoryEfficiency";

		public static readonly StaticString NumberOfImprovementsOfSubCategoryShips = "NumberOfImprovementsOfSubCategoryShips";

		public static readonly StaticString BaseEmpireMoney = "BaseEmpireMoney";

		public static readonly StaticString BaseEmpireResearch = "BaseEmpireResearch";
	}

	/// <summary>
	/// Marketplace keys. The cooldowns come as Base/plain/Net triples for events, hero spawns and
	/// ship spawns, and the diplomatic counts come as current and LastTurn pairs.
	/// </summary>
	public static class Marketplace
	{
		/// <summary>
		/// "Turn" is a different text from the "CurrentTurn" of the outer class and Empire.
		/// </summary>
		public static readonly StaticString Turn = "Turn";

		/// <summary>
		/// OwnerTaxRate has Minimum and Maximum texts. AbstractTaxRate and
		/// TurnsSinceLastTaxRateChange are separate.
		/// </summary>
		public static readonly StaticString OwnerTaxRate = "OwnerTaxRate";

		public static readonly StaticString MinimumOwnerTaxRate = "MinimumOwnerTaxRate";

		public static readonly StaticString MaximumOwnerTaxRate = "MaximumOwnerTaxRate";

		public static readonly StaticString AbstractTaxRate = "AbstractTaxRate";

		public static readonly StaticString TurnsSinceLastTaxRateChange = "TurnsSinceLastTaxRateChange";

		public static readonly StaticString TradableHistorySpanTurnCount = "TradableHistorySpanTurnCount";

		/// <summary>
		/// DustGlobalProduction repeats Empire's text. The LastTurn form on the next field exists
		/// only here.
		/// </summary>
		public static readonly StaticString DustGlobalProduction = "DustGlobalProduction";

		public static readonly StaticString DustGlobalProductionLastTurn = "DustGlobalProductionLastTurn";

		public static readonly StaticString BaseEventCooldown = "BaseEventCooldown";

		public static readonly StaticString EventCooldown = "EventCooldown";

		public static readonly StaticString NetEventCooldown = "NetEventCooldown";

		/// <summary>
		/// A plain-string template. Filling {0} with a pass number gives, for example,
		/// "MarketplaceEventPass1Chance" for 1.
		/// </summary>
		public static readonly string MarketplaceEventChance = "MarketplaceEventPass{0}Chance";

		public static readonly StaticString HeroSpawnCooldown = "HeroSpawnCooldown";

		public static readonly StaticString NetHeroSpawnCooldown = "NetHeroSpawnCooldown";

		public static readonly StaticString BaseHeroSpawnCooldown = "BaseHeroSpawnCooldown";

		public static readonly StaticString HeroMaximumLevelDifference = "HeroMaximumLevelDifference";

		public static readonly StaticString ShipSpawnCooldown = "ShipSpawnCooldown";

		public static readonly StaticString NetShipSpawnCooldown = "NetShipSpawnCooldown";

		public static readonly StaticString BaseShipSpawnCooldown = "BaseShipSpawnCooldown";

		/// <summary>
		/// ShipSpawnMinimumCount and ShipSpawnMaximumCount are separate texts.
		/// </summary>
		public static readonly StaticString ShipSpawnMinimumCount = "ShipSpawnMinimumCount";

		public static readonly StaticString ShipSpawnMaximumCount = "ShipSpawnMaximumCount";

		/// <summary>
		/// ColdWar, War, Peace and Alliance each have a Count and a CountLastTurn text.
		/// </summary>
		public static readonly StaticString ColdWarCount = "ColdWarCount";

		public static readonly StaticString ColdWarCountLastTurn = "ColdWarCountLastTurn";

		public static readonly StaticString WarCount = "WarCount";

		public static readonly StaticString WarCountLastTurn = "WarCountLastTurn";

		public static readonly StaticString PeaceCount = "PeaceCount";

		public static readonly StaticString PeaceCountLastTurn = "PeaceCountLastTurn";

		public static readonly StaticString AllianceCount = "AllianceCount";

		public static readonly StaticString AllianceCountLastTurn = "AllianceCountLastTurn";

		/// <summary>
		/// Empire.NumberOfMajorEmpires is a different text.
		/// </summary>
		public static readonly StaticString MajorEmpiresCount = "MajorEmpiresCount";

		/// <summary>
		/// MarketplaceSiegeTime and MarketplaceBlockadeTime keep the "Marketplace" prefix that the
		/// other texts in this group lack.
		/// </summary>
		public static readonly StaticString MarketplaceSiegeTime = "MarketplaceSiegeTime";

		public static readonly StaticString MarketplaceBlockadeTime = "MarketplaceBlockadeTime";
	}

	/// <summary>
	/// EmpireTimeBubblesMoneyUpkeep repeats Empire's text. VisionRadius and FogOfWarRadius use
	/// "Radius" rather than "Range".
	/// </summary>
	public static class TimeBubble
	{
		public static readonly StaticString EmpireTimeBubblesMoneyUpkeep = "EmpireTimeBubblesMoneyUpkeep";

		public static readonly StaticString EmpireMoneyUpkeepMultiplierPerTurn = "EmpireMoneyUpkeepMultiplierPerTurn";

		public static readonly StaticString VisionRadius = "VisionRadius";

		public static readonly StaticString FogOfWarRadius = "FogOfWarRadius";

		public static readonly StaticString HackingSpeedMultiplierFromTimeBubble = "HackingSpeedMultiplierFromTimeBubble";
	}

	/// <summary>
	/// This group shares six texts with TradableResource. It adds MaximumCount, while
	/// TradableResource adds ChancesToRefill and StockIncreasePerTurn.
	/// </summary>
	public static class TradableCategory
	{
		public static readonly StaticString MaximumCount = "MaximumCount";

		public static readonly StaticString QuantityBoughtThisTurn = "QuantityBoughtThisTurn";

		public static readonly StaticString QuantitySoldThisTurn = "QuantitySoldThisTurn";

		public static readonly StaticString QuantityBoughtLastTurn = "QuantityBoughtLastTurn";

		public static readonly StaticString QuantitySoldLastTurn = "QuantitySoldLastTurn";

		public static readonly StaticString TurnsSinceLastTimeBought = "TurnsSinceLastTimeBought";

		public static readonly StaticString TurnsSinceLastTimeSold = "TurnsSinceLastTimeSold";
	}

	/// <summary>
	/// Value and Demand each have a LastTurn text. Lifetime and Quantity each have a Maximum text.
	/// Lifetime repeats Empire's text.
	/// </summary>
	public static class Tradable
	{
		public static readonly StaticString BaseValue = "BaseValue";

		public static readonly StaticString Quantity = "Quantity";

		public static readonly StaticString MaximumQuantity = "MaximumQuantity";

		public static readonly StaticString Value = "Value";

		public static readonly StaticString ValueLastTurn = "ValueLastTurn";

		public static readonly StaticString Lifetime = "Lifetime";

		public static readonly StaticString MaximumLifetime = "MaximumLifetime";

		public static readonly StaticString Demand = "Demand";

		public static readonly StaticString DemandLastTurn = "DemandLastTurn";
	}

	public static class TradableResource
	{
		public static readonly StaticString QuantityBoughtThisTurn = "QuantityBoughtThisTurn";

		public static readonly StaticString QuantitySoldThisTurn = "QuantitySoldThisTurn";

		public static readonly StaticString QuantityBoughtLastTurn = "QuantityBoughtLastTurn";

		public static readonly StaticString QuantitySoldLastTurn = "QuantitySoldLastTurn";

		public static readonly StaticString TurnsSinceLastTimeBought = "TurnsSinceLastTimeBought";

		public static readonly StaticString TurnsSinceLastTimeSold = "TurnsSinceLastTimeSold";

		public static readonly StaticString ChancesToRefill = "ChancesToRefill";

		public static readonly StaticString StockIncreasePerTurn = "StockIncreasePerTurn";
	}

	/// <summary>
	/// These are three research texts. UnlockedTechnologyCount differs from
	/// Empire.TechnologiesUnlockedFirst.
	/// </summary>
	public static class Research
	{
		public static readonly StaticString TechnologyQuadrantGlobalProgress = "TechnologyQuadrantGlobalProgress";

		public static readonly StaticString TechnologyTotalStageUnlocked = "TechnologyTotalStageUnlocked";

		public static readonly StaticString UnlockedTechnologyCount = "UnlockedTechnologyCount";
	}

	/// <summary>
	/// RelationPoint and Trend each have a Minimum text. HasSuzerain stands alone.
	/// </summary>
	public static class MinorRelation
	{
		public static readonly StaticString RelationPoint = "RelationPoint";

		public static readonly StaticString MinimumRelationPoint = "MinimumRelationPoint";

		public static readonly StaticString Trend = "Trend";

		public static readonly StaticString MinimumTrend = "MinimumTrend";

		public static readonly StaticString HasSuzerain = "HasSuzerain";
	}

	/// <summary>
	/// BaseProcessingPowerAllocation and FinalProcessingPowerAllocation repeat HackingBeacon. The
	/// ForSelf and ForOthers texts repeat StarSystem.
	/// </summary>
	public static class HackingProgram
	{
		public static readonly StaticString BaseProcessingPowerAllocation = "BaseProcessingPowerAllocation";

		public static readonly StaticString FinalProcessingPowerAllocation = "FinalProcessingPowerAllocation";

		public static readonly StaticString HackingSpeedMultiplierForSelf = "HackingSpeedMultiplierForSelf";

		public static readonly StaticString HackingSpeedMultiplierForOthers = "HackingSpeedMultiplierForOthers";

		public static readonly StaticString IsAllocated = "IsAllocated";
	}

	/// <summary>
	/// ProcessingPowerAllocation has no Base or Final word, so it differs from the HackingProgram
	/// and HackingBeacon texts. TurnsBeforeDestruction repeats Planet and ShipModule_Destruction.
	/// </summary>
	public static class HackingOperationBackdoor
	{
		public static readonly StaticString TurnsBeforeDestruction = "TurnsBeforeDestruction";

		public static readonly StaticString HackingSpeedMultiplierFromBackdoor = "HackingSpeedMultiplierFromBackdoor";

		public static readonly StaticString ProcessingPowerAllocation = "ProcessingPowerAllocation";
	}

	/// <summary>
	/// Both texts repeat Probe. Empire has "DetectionProbe"-prefixed versions of both.
	/// </summary>
	public static class DetectionProbe
	{
		public static readonly StaticString VisionRange = "VisionRange";

		public static readonly StaticString VisionStrength = "VisionStrength";
	}

	/// <summary>
	/// MaxChargeTime uses "Max" rather than "Maximum". The two allocation texts repeat
	/// HackingProgram.
	/// </summary>
	public static class HackingBeacon
	{
		public static readonly StaticString BaseProcessingPowerAllocation = "BaseProcessingPowerAllocation";

		public static readonly StaticString FinalProcessingPowerAllocation = "FinalProcessingPowerAllocation";

		public static readonly StaticString MaxChargeTime = "MaxChargeTime";
	}
}
