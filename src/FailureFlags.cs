/*
 * Holds one shared catalog of named failure keys. Each public static field is a StaticString built
 * once from a string literal, so other code can hand back or compare a shared field instead of
 * spelling the string again. The class has no methods and no instance state. Its only work is the
 * static field initialization, which the runtime completes before the first field is read. The
 * literal passed to each constructor is the key the object carries, and for most fields it is
 * spelled the same as the field name. Fields sit in loose runs by subject: costs, fleets,
 * colonization, combat, diplomacy, hacking, mods and sessions.
 */
using Cyrotor;

/// <summary>
/// Being static, the class cannot be instantiated or derived from. Every key is reached through the
/// type name, as in FailureFlags.CannotAfford, so all callers share the same field values.
/// </summary>
public static class FailureFlags
{
	/// <summary>
	/// The initializers run top to bottom in the order written, and none of them reads another
	/// field. The key is the literal inside the constructor call, so renaming a field leaves its
	/// key unchanged, while editing a literal changes the key for every use of that field. The
	/// fields are not marked readonly, so assigning to one anywhere would replace the object that
	/// every later reader sees.
	/// </summary>
	public static StaticString NotInEarlyAccess = new StaticString("NotInEarlyAccess");

	public static StaticString ComingSoon = new StaticString("ComingSoon");

	/// <summary>
	/// DLCNotAvailable is a separate literal from DLCNotInstalled and NoChangesDLC further down. A
	/// check that tests one of these fields does not cover the others.
	/// </summary>
	public static StaticString DLCNotAvailable = new StaticString("DLCNotAvailable");

	/// <summary>
	/// CannotAfford is the plain cost key, and the fields after it each carry a longer literal of
	/// their own, one for each kind of payment. A caller that reports only CannotAfford loses the
	/// more specific key, so code choosing between them must test for each field it wants to tell
	/// apart.
	/// </summary>
	public static StaticString CannotAfford = new StaticString("CannotAfford");

	public static StaticString CannotAffordOnFleet = new StaticString("CannotAffordOnFleet");

	public static StaticString CannotAffordRetrofit = new StaticString("CannotAffordRetrofit");

	/// <summary>
	/// The buyout variants split along two axes. One is what is bought: technology, system, outpost
	/// or the general case. The other is what pays: empire money or empire points. For example, a
	/// technology paid with points maps to CannotAffordTechnologyEmpirePointBuyout, not to
	/// CannotAffordEmpirePointBuyout, because these are separate literals.
	/// </summary>
	public static StaticString CannotAffordBuyout = new StaticString("CannotAffordBuyout");

	public static StaticString CannotAffordEmpirePointBuyout = new StaticString("CannotAffordEmpirePointBuyout");

	public static StaticString CannotAffordTechnologyEmpireMoneyBuyout = new StaticString("CannotAffordTechnologyEmpireMoneyBuyout");

	public static StaticString CannotAffordTechnologyEmpirePointBuyout = new StaticString("CannotAffordTechnologyEmpirePointBuyout");

	public static StaticString CannotAffordSystemEmpireMoneyBuyout = new StaticString("CannotAffordSystemEmpireMoneyBuyout");

	public static StaticString CannotAffordSystemEmpirePointBuyout = new StaticString("CannotAffordSystemEmpirePointBuyout");

	public static StaticString CannotAffordOutpostBuyout = new StaticString("CannotAffordOutpostBuyout");

	/// <summary>
	/// These four extra-cost keys differ only in scope: one ship, all ships, the empire or the
	/// mothership. Each is its own literal, so the scope has to be chosen when the key is picked.
	/// </summary>
	public static StaticString CannotAffordExtraCostsOnOneShip = new StaticString("CannotAffordExtraCostsOnOneShip");

	public static StaticString CannotAffordExtraCostsOnAllShips = new StaticString("CannotAffordExtraCostsOnAllShips");

	public static StaticString CannotAffordExtraCostsOnEmpire = new StaticString("CannotAffordExtraCostsOnEmpire");

	public static StaticString CannotAffordExtraCostsOnMothership = new StaticString("CannotAffordExtraCostsOnMothership");

	public static StaticString CannotAffordHeroHeal = new StaticString("CannotAffordHeroHeal");

	public static StaticString CannotAffordRepair = new StaticString("CannotAffordRepair");

	/// <summary>
	/// CannotAffordEmpirePoints and CannotAffordEmpireMoney carry no buyout suffix, which keeps
	/// them apart from the buyout keys above even when the same resource is short.
	/// </summary>
	public static StaticString CannotAffordEmpirePoints = new StaticString("CannotAffordEmpirePoints");

	public static StaticString CannotAffordEmpireMoney = new StaticString("CannotAffordEmpireMoney");

	public static StaticString CannotAffordResourceCost = new StaticString("CannotAffordResourceCost");

	/// <summary>
	/// These three buyout keys name conditions other than cost: a locked technology, a construction
	/// that forbids buyout, and an affinity mismatch. They sit next to the cost keys, but each is a
	/// different literal from every CannotAfford key.
	/// </summary>
	public static StaticString BuyoutTechnologyNotUnlocked = new StaticString("BuyoutTechnologyNotUnlocked");

	public static StaticString BuyoutForbiddenOnThisConstruction = new StaticString("BuyoutForbiddenOnThisConstruction");

	public static StaticString BuyoutIncompatibleAffinity = new StaticString("BuyoutIncompatibleAffinity");

	/// <summary>
	/// The construction keys name states of a construction: turn based, already bought out,
	/// finishing next turn, cancelled, already queued or no longer valid. Each is its own key, so
	/// code reporting on a construction picks exactly one of them.
	/// </summary>
	public static StaticString ConstructionIsTurnBased = new StaticString("ConstructionIsTurnBased");

	public static StaticString ConstructionAlreadyBoughtOut = new StaticString("ConstructionAlreadyBoughtOut");

	public static StaticString ConstructionWillBeFinishedNextTurn = new StaticString("ConstructionWillBeFinishedNextTurn");

	public static StaticString ConstructionWillBeCancelled = new StaticString("ConstructionWillBeCancelled");

	public static StaticString ConstructionAlreadyQueued = new StaticString("ConstructionAlreadyQueued");

	public static StaticString ConstructionNoLongerValid = new StaticString("ConstructionNoLongerValid");

	public static StaticString NoRelevantConstruction = new StaticString("NoRelevantConstruction");

	/// <summary>
	/// The orbit keys step from general to specific: not in orbit, not in a friendly orbit, and
	/// fleets not sharing one orbit. A caller testing for one of them does not match the others.
	/// </summary>
	public static StaticString FleetNotInOrbit = new StaticString("FleetNotInOrbit");

	public static StaticString FleetNotInFriendlyOrbit = new StaticString("FleetNotInFriendlyOrbit");

	public static StaticString FleetsNotInSameOrbit = new StaticString("FleetsNotInSameOrbit");

	public static StaticString FleetCannotBeModified = new StaticString("FleetCannotBeModified");

	/// <summary>
	/// The lone-hero and hero-ship keys single out hero ships from the general fleet and ship keys
	/// nearby. HeroShipCannotBeScrapped and ShipCannotBeScrapped are separate literals, as are
	/// CannotMoveHeroShip and FleetCannotMove further down.
	/// </summary>
	public static StaticString FleetCannotDisbandLoneHero = new StaticString("FleetCannotDisbandLoneHero");

	public static StaticString CannotMoveHeroShip = new StaticString("CannotMoveHeroShip");

	public static StaticString OneOfFleetsCannotBeModified = new StaticString("OneOfFleetsCannotBeModified");

	public static StaticString HeroShipCannotBeScrapped = new StaticString("HeroShipCannotBeScrapped");

	public static StaticString ShipCannotBeScrapped = new StaticString("ShipCannotBeScrapped");

	/// <summary>
	/// ShipIsInEncounter names a single ship, while OneOrMoreFleetsAreInEncounter names a group of
	/// fleets. The encounter state keys further down, such as EncounterInProgress, are different
	/// literals again.
	/// </summary>
	public static StaticString ShipIsInEncounter = new StaticString("ShipIsInEncounter");

	public static StaticString OneOrMoreFleetsAreInEncounter = new StaticString("OneOrMoreFleetsAreInEncounter");

	public static StaticString TooManyCommandPoints = new StaticString("TooManyCommandPoints");

	public static StaticString ShipCannotBeReassigned = new StaticString("ShipCannotBeReassigned");

	public static StaticString ShipCannotBeInHangar = new StaticString("ShipCannotBeInHangar");

	/// <summary>
	/// These selection keys describe what the current selection holds: only fleets, fleets the
	/// player owns, no fleet at all, a hangar instead of a fleet, or fewer than two fleets.
	/// NoShipsSelected and NoSelection below are separate keys.
	/// </summary>
	public static StaticString MustSelectOnlyFleets = new StaticString("MustSelectOnlyFleets");

	public static StaticString FleetsArentYours = new StaticString("FleetsArentYours");

	public static StaticString NoFleetSelected = new StaticString("NoFleetSelected");

	public static StaticString HangarIsSelectedInsteadOfFleet = new StaticString("HangarIsSelectedInsteadOfFleet");

	public static StaticString NeedTwoFleetsSelected = new StaticString("NeedTwoFleetsSelected");

	public static StaticString NotEnoughActionPoints = new StaticString("NotEnoughActionPoints");

	/// <summary>
	/// FleetIsAllied and FleetIsAlliedForMetaplot are separate literals. Code that accepts either
	/// reason has to test for both fields.
	/// </summary>
	public static StaticString FleetIsAllied = new StaticString("FleetIsAllied");

	public static StaticString FleetIsAlliedForMetaplot = new StaticString("FleetIsAlliedForMetaplot");

	/// <summary>
	/// Both privateer keys name a target that privateers may not attack, pirates or a minor system.
	/// The privateer and guarding keys near the end of the catalog are a different set.
	/// </summary>
	public static StaticString PrivateersCannotAttackPirates = new StaticString("PrivateersCannotAttackPirates");

	public static StaticString PrivateersCannotAttackMinorSystem = new StaticString("PrivateersCannotAttackMinorSystem");

	public static StaticString FleetRequired = new StaticString("FleetRequired");

	public static StaticString OnlyOneOfTheseShipsPerFleet = new StaticString("OnlyOneOfTheseShipsPerFleet");

	/// <summary>
	/// Each fight key has an UnlessDetached twin, for the player's fleet and for the enemy fleet.
	/// That gives four separate literals covering who cannot fight and whether detaching would
	/// change that.
	/// </summary>
	public static StaticString FleetCannotFight = new StaticString("FleetCannotFight");

	public static StaticString FleetCannotFightUnlessDetached = new StaticString("FleetCannotFightUnlessDetached");

	public static StaticString EnemyFleetCannotFight = new StaticString("EnemyFleetCannotFight");

	public static StaticString EnemyFleetCannotFightUnlessDetached = new StaticString("EnemyFleetCannotFightUnlessDetached");

	/// <summary>
	/// NoAttackableFleet, NoAttackableSystem and FleetNoneAppropriateInOrbit each name an empty
	/// target set. CannotAttackHangar names one excluded target kind.
	/// </summary>
	public static StaticString NoAttackableFleet = new StaticString("NoAttackableFleet");

	public static StaticString NoAttackableSystem = new StaticString("NoAttackableSystem");

	public static StaticString FleetNoneAppropriateInOrbit = new StaticString("FleetNoneAppropriateInOrbit");

	public static StaticString CannotAttackHangar = new StaticString("CannotAttackHangar");

	/// <summary>
	/// The colonization block mixes empire-level, system-level and planet-level keys.
	/// EmpireCannotColonize, SystemAlreadyColonized and PlanetAlreadyColonized are separate
	/// literals, as are CannotColonizeSystem and CannotColonizePlanet further down.
	/// </summary>
	public static StaticString EmpireCannotColonize = new StaticString("EmpireCannotColonize");

	public static StaticString PlanetsArentColonizable = new StaticString("PlanetsArentColonizable");

	public static StaticString NoProbeInStock = new StaticString("NoProbeInStock");

	/// <summary>
	/// The three StarSystemStateIsnt keys each name one required star system state, outpost, colony
	/// or ghost. A check expecting a particular state returns the key for that state.
	/// </summary>
	public static StaticString StarSystemStateIsntOutpost = new StaticString("StarSystemStateIsntOutpost");

	public static StaticString StarSystemStateIsntColony = new StaticString("StarSystemStateIsntColony");

	public static StaticString StarSystemStateIsntGhost = new StaticString("StarSystemStateIsntGhost");

	public static StaticString PlanetColonizationQueued = new StaticString("PlanetColonizationQueued");

	public static StaticString PlanetAlreadyColonized = new StaticString("PlanetAlreadyColonized");

	public static StaticString PlanetsAlreadyGhosted = new StaticString("PlanetsAlreadyGhosted");

	public static StaticString NodeIsNotStarSystem = new StaticString("NodeIsNotStarSystem");

	public static StaticString SystemAlreadyColonized = new StaticString("SystemAlreadyColonized");

	public static StaticString MustColonizeWithConstructible = new StaticString("MustColonizeWithConstructible");

	/// <summary>
	/// SystemWasPurposelyRazed and SystemWasRazedThisTurn are separate keys, one for razing on
	/// purpose and one for razing in the current turn.
	/// </summary>
	public static StaticString SystemWasPurposelyRazed = new StaticString("SystemWasPurposelyRazed");

	public static StaticString SystemWasRazedThisTurn = new StaticString("SystemWasRazedThisTurn");

	public static StaticString MaximumOnePlanetPerOutpost = new StaticString("MaximumOnePlanetPerOutpost");

	/// <summary>
	/// The CannotColonize keys here each name one reason: enemy influence, hunting grounds and
	/// neighbours of an empire. CannotColonizeSystem and CannotColonizePlanet further down are
	/// other literals.
	/// </summary>
	public static StaticString CannotColonizeUnderEnemyInfluence = new StaticString("CannotColonizeUnderEnemyInfluence");

	public static StaticString CannotColonizeHuntingGrounds = new StaticString("CannotColonizeHuntingGrounds");

	public static StaticString OutpostHasNoMigrationSource = new StaticString("OutpostHasNoMigrationSource");

	public static StaticString NodeIsNotVisible = new StaticString("NodeIsNotVisible");

	public static StaticString CannotColonizeNeighboursOfEmpire = new StaticString("CannotColonizeNeighboursOfEmpire");

	/// <summary>
	/// This is the first of several keys ending in BecauseContextualDiplomacy. The others cover
	/// raiding, hero assignment, time bubbles, rooting and hacking. Each is its own literal, so
	/// code that treats every diplomacy block alike must list each field.
	/// </summary>
	public static StaticString CannotAttackEmpireBecauseContextualDiplomacy = new StaticString("CannotAttackEmpireBecauseContextualDiplomacy");

	public static StaticString CannotAttackEmpireBecauseTrespassingTermIsPending = new StaticString("CannotAttackEmpireBecauseTrespassingTermIsPending");

	/// <summary>
	/// The encounter keys separate a ground battle, an encounter already running, one in progress,
	/// one in preparation and one in progress on an empire. Each is its own literal, so a check for
	/// one does not catch the others.
	/// </summary>
	public static StaticString GroundBattleInProgress = new StaticString("GroundBattleInProgress");

	public static StaticString EncounterAlreadyInProgress = new StaticString("EncounterAlreadyInProgress");

	public static StaticString EncounterInProgress = new StaticString("EncounterInProgress");

	public static StaticString EncounterInPreparation = new StaticString("EncounterInPreparation");

	public static StaticString EncounterInProgressOnEmpire = new StaticString("EncounterInProgressOnEmpire");

	public static StaticString ContenderHasRetreated = new StaticString("ContenderHasRetreated");

	/// <summary>
	/// NodeIsBeingGuarded and NodeIsBeingGuardedByCitadel are separate keys. The two
	/// AtLeastOneCitadel keys after them name how a citadel affects movement: a changed path, or no
	/// free move.
	/// </summary>
	public static StaticString NodeIsBeingGuarded = new StaticString("NodeIsBeingGuarded");

	public static StaticString NodeIsBeingGuardedByCitadel = new StaticString("NodeIsBeingGuardedByCitadel");

	public static StaticString AtLeastOneCitadelCausesOtherPath = new StaticString("AtLeastOneCitadelCausesOtherPath");

	public static StaticString AtLeastOneCitadelPreventsFreeMove = new StaticString("AtLeastOneCitadelPreventsFreeMove");

	/// <summary>
	/// Each SystemIsBeing key names one ongoing process on a system: invasion, blockade, freeze or
	/// conversion. SiegeInProgress and NotUnderSiege further down cover siege state on their own.
	/// </summary>
	public static StaticString SiegeInProgress = new StaticString("SiegeInProgress");

	public static StaticString SystemIsBeingInvaded = new StaticString("SystemIsBeingInvaded");

	public static StaticString SystemIsBeingBlockaded = new StaticString("SystemIsBeingBlockaded");

	public static StaticString SystemIsBeingFrozen = new StaticString("SystemIsBeingFrozen");

	public static StaticString SystemIsBeingConverted = new StaticString("SystemIsBeingConverted");

	/// <summary>
	/// The exploration and mothership keys each name an empty or busy state: nothing to explore, a
	/// curiosity already being researched, nothing searchable, a reclaim already running, or no
	/// wreck present.
	/// </summary>
	public static StaticString NoExplorableNode = new StaticString("NoExplorableNode");

	public static StaticString CuriosityIsBeingResearched = new StaticString("CuriosityIsBeingResearched");

	public static StaticString NoSearchableCuriosity = new StaticString("NoSearchableCuriosity");

	public static StaticString MothershipAlreadyBeingReclaimed = new StaticString("MothershipAlreadyBeingReclaimed");

	public static StaticString NoWreckedMothership = new StaticString("NoWreckedMothership");

	/// <summary>
	/// NotEnoughManpower is the manpower shortage key. ManpowerFull further down is a separate key
	/// for the opposite limit.
	/// </summary>
	public static StaticString NotEnoughManpower = new StaticString("NotEnoughManPower");

	public static StaticString CannotAttackOwnSystem = new StaticString("CannotAttackOwnSystem");

	/// <summary>
	/// NoSuitableSystemFound and NoSuitablePlanetFound are separate keys, one per level of the
	/// search.
	/// </summary>
	public static StaticString NoSuitableSystemFound = new StaticString("NoSuitableSystemFound");

	public static StaticString NoSuitablePlanetFound = new StaticString("NoSuitablePlanetFound");

	public static StaticString NotUnderSiege = new StaticString("NotUnderSiege");

	public static StaticString OpponentMilitaryPower = new StaticString("OpponentMilitaryPower");

	/// <summary>
	/// Two keys name the same-turn attack limit: one for attacking again and one for a siege
	/// blocked by that earlier attack. A caller must pick the one that matches the action it
	/// refused.
	/// </summary>
	public static StaticString SystemAlreadyAttackedThisTurn = new StaticString("SystemAlreadyAttackedThisTurn");

	public static StaticString NoSiegeBecauseSystemAttackedThisTurn = new StaticString("NoSiegeBecauseSystemAttackedThisTurn");

	/// <summary>
	/// Outcome and replay are separate waiting states after a ground battle, each with its own key.
	/// </summary>
	public static StaticString SystemIsWaitingForGroundBattleOutcome = new StaticString("SystemIsWaitingForGroundBattleOutcome");

	public static StaticString SystemIsWaitingForGroundBattleReplay = new StaticString("SystemIsWaitingForGroundBattleReplay");

	public static StaticString NoOutcomeAvailableOnTarget = new StaticString("NoOutcomeAvailableOnTarget");

	/// <summary>
	/// CannotFollowPath, DirectionIsInvalid and ResourceDoesntExistHere each name a different
	/// problem with a request. They share no literal with the movement keys further down.
	/// </summary>
	public static StaticString CannotFollowPath = new StaticString("CannotFollowPath");

	public static StaticString DirectionIsInvalid = new StaticString("DirectionIsInvalid");

	public static StaticString ResourceDoesntExistHere = new StaticString("ResourceDoesntExistHere");

	/// <summary>
	/// The hangar and ship keys split by cause: no hangar, nothing selected, nothing to update,
	/// ships not docked, or all ships healthy. AllShipsUpToDate and AllShipsAreHealthy name a
	/// request that has nothing left to do.
	/// </summary>
	public static StaticString SystemHasNoHangar = new StaticString("SystemHasNoHangar");

	public static StaticString NoShipsSelected = new StaticString("NoShipsSelected");

	public static StaticString AllShipsUpToDate = new StaticString("AllShipsUpToDate");

	public static StaticString ShipsArentDocked = new StaticString("ShipsArentDocked");

	public static StaticString AllShipsAreHealthy = new StaticString("AllShipsAreHealthy");

	/// <summary>
	/// CannotRetrofitHeroShip and CannotRetrofitShip are separate literals, so a hero ship refusal
	/// can be reported apart from the general case. ShipLockedInGarrison names a third reason.
	/// </summary>
	public static StaticString CannotRetrofitHeroShip = new StaticString("CannotRetrofitHeroShip");

	public static StaticString CannotRetrofitShip = new StaticString("CannotRetrofitShip");

	public static StaticString ShipLockedInGarrison = new StaticString("ShipLockedInGarrison");

	/// <summary>
	/// The three Error keys keep the Error prefix inside their literals as well. They cover a
	/// missing context, an invalid context and an invalid ship.
	/// </summary>
	public static StaticString ErrorMissingContext = new StaticString("ErrorMissingContext");

	public static StaticString ErrorInvalidContext = new StaticString("ErrorInvalidContext");

	public static StaticString ErrorShipInvalid = new StaticString("ErrorShipInvalid");

	/// <summary>
	/// The academy keys step through what the player lacks: discovery, a known location or
	/// ownership. The two MustHave...OrFindAcademy keys name a pair of alternatives that would
	/// satisfy the requirement.
	/// </summary>
	public static StaticString AcademyNotDiscovered = new StaticString("AcademyNotDiscovered");

	public static StaticString NoEmpireMet = new StaticString("NoEmpireMet");

	public static StaticString MissingMilitaryTech = new StaticString("MissingMilitaryTech");

	public static StaticString NoQuestReceived = new StaticString("NoQuestReceived");

	public static StaticString PlanetNotOwned = new StaticString("PlanetNotOwned");

	public static StaticString NoReductionAvailable = new StaticString("NoReductionAvailable");

	public static StaticString NoTerraformationAvailable = new StaticString("NoTerraformationAvailable");

	public static StaticString SystemAlreadyAtMaxLevel = new StaticString("SystemAlreadyAtMaxLevel");

	/// <summary>
	/// The recipe keys go from an empty recipe, through a wrong count, incomplete ingredients and a
	/// duplicate, to a general creation failure and a missing technology. Code validating a recipe
	/// returns the one key that matches the failed check.
	/// </summary>
	public static StaticString EmptyRecipe = new StaticString("EmptyRecipe");

	public static StaticString WrongNumberOfIngredients = new StaticString("WrongNumberOfIngredients");

	public static StaticString IncompleteIngredients = new StaticString("IncompleteIngredients");

	public static StaticString AlreadyExists = new StaticString("AlreadyExists");

	public static StaticString CannotCreateRecipe = new StaticString("CannotCreateRecipe");

	public static StaticString RecipeTechnologyNotResearched = new StaticString("RecipeTechnologyNotResearched");

	public static StaticString AcademyLocationUnknown = new StaticString("AcademyLocationUnknown");

	public static StaticString YouDontOwnTheAcademy = new StaticString("YouDontOwnTheAcademy");

	public static StaticString MustHaveTechnologyOrFindAcademy = new StaticString("MustHaveTechnologyOrFindAcademy");

	public static StaticString MustBuildImprovementOrFindAcademy = new StaticString("MustBuildImprovementOrFindAcademy");

	/// <summary>
	/// HeroUnlockIsCurrentlyLocked and HeroHealingIsCurrentlyLocked name two separate hero locks,
	/// each with its own literal.
	/// </summary>
	public static StaticString HeroUnlockIsCurrentlyLocked = new StaticString("HeroUnlockIsCurrentlyLocked");

	public static StaticString HeroHealingIsCurrentlyLocked = new StaticString("HeroHealingIsCurrentlyLocked");

	/// <summary>
	/// For this field the key is the literal "Technology", not the field name, so anything that
	/// matches on the key string sees that value.
	/// </summary>
	public static StaticString MustHaveTechnology = new StaticString("Technology");

	/// <summary>
	/// MustntHaveTechnology and MustntHaveAffinity are negative requirements, kept as literals
	/// separate from the positive technology key above.
	/// </summary>
	public static StaticString MustntHaveTechnology = new StaticString("MustntHaveTechnology");

	public static StaticString MustntHaveAffinity = new StaticString("MustntHaveAffinity");

	/// <summary>
	/// The hero keys cover cooldown, injury, an empty department, a fleet or system that already
	/// has a hero, and an attached mothership. FleetIsBusy, FleetIsEmpty, FleetIsPrivateers and
	/// FleetIsAutomated each name one fleet condition that blocks an assignment.
	/// </summary>
	public static StaticString HeroAssignmentOnCooldown = new StaticString("HeroAssignmentOnCooldown");

	public static StaticString HeroIsInjured = new StaticString("HeroIsInjured");

	public static StaticString NoHeroesInDepartment = new StaticString("NoHeroesInDepartment");

	public static StaticString FleetAlreadyHasAHero = new StaticString("FleetAlreadyHasAHero");

	public static StaticString CannotDoThisOnAttachedMothership = new StaticString("CannotDoThisOnAttachedMothership");

	public static StaticString NoMothershipInOrbit = new StaticString("NoMothershipInOrbit");

	public static StaticString FleetIsBusy = new StaticString("FleetIsBusy");

	public static StaticString SystemAlreadyHasAHero = new StaticString("SystemAlreadyHasAHero");

	public static StaticString FleetIsEmpty = new StaticString("FleetIsEmpty");

	public static StaticString FleetIsPrivateers = new StaticString("FleetIsPrivateers");

	public static StaticString FleetIsAutomated = new StaticString("FleetIsAutomated");

	public static StaticString NotHeroAssignation = new StaticString("NotHeroAssignation");

	public static StaticString HeroAssignmentLockedBecauseContextualDiplomacy = new StaticString("HeroAssignmentLockedBecauseContextualDiplomacy");

	/// <summary>
	/// The trading company keys separate the company count limit from the headquarters and
	/// subsidiary limits. MaximumNumberOfTradingCompanySubsidiariesIsZero is a different key from
	/// the reached-maximum case, so a limit of zero can be reported apart from a filled limit.
	/// </summary>
	public static StaticString MaximumNumberOfTradingCompaniesReached = new StaticString("MaximumNumberOfTradingCompaniesReached");

	public static StaticString MaximumNumberOfTradingCompanyHeadquartersReached = new StaticString("MaximumNumberOfTradingCompanyHeadquartersReached");

	public static StaticString MaximumNumberOfTradingCompanySubsidiariesReached = new StaticString("MaximumNumberOfTradingCompanySubsidiariesReached");

	/// <summary>
	/// The two InvalidColonizedStarSystem keys name a colonized star system that does not fit, one
	/// for headquarters and one for subsidiaries.
	/// </summary>
	public static StaticString InvalidColonizedStarSystemWithTradingCompanyHeadquarters = new StaticString("InvalidColonizedStarSystemWithTradingCompanyHeadquarters");

	public static StaticString InvalidColonizedStarSystemWithTradingCompanySubsidiaries = new StaticString("InvalidColonizedStarSystemWithTradingCompanySubsidiaries");

	public static StaticString MaximumNumberOfTradingCompanySubsidiariesIsZero = new StaticString("MaximumNumberOfTradingCompanySubsidiariesIsZero");

	/// <summary>
	/// ShipDesignIsUnchanged and ShipDesignIsInvalid are separate keys, so a save attempt with no
	/// edits can be told apart from one with a bad design.
	/// </summary>
	public static StaticString ShipDesignIsUnchanged = new StaticString("ShipDesignIsUnchanged");

	public static StaticString ShipDesignIsInvalid = new StaticString("ShipDesignIsInvalid");

	/// <summary>
	/// The power keys separate empire expedition power from fleet expedition power, and both from
	/// the detection level key. Each is its own literal.
	/// </summary>
	public static StaticString DetectionLevelTooLow = new StaticString("DetectionLevelTooLow");

	public static StaticString EmpireExpeditionPowerTooLow = new StaticString("EmpireExpeditionPowerTooLow");

	public static StaticString FleetExpeditionPowerTooLow = new StaticString("FleetExpeditionPowerTooLow");

	public static StaticString CuriosityIsLocked = new StaticString("CuriosityIsLocked");

	public static StaticString QuestConditionsNotMet = new StaticString("QuestConditionsNotMet");

	public static StaticString CuriosityMustBeSearchedByFleet = new StaticString("CuriosityMustBeSearchedByFleet");

	/// <summary>
	/// The three CannotAttackFor keys name influence, a diplomatic reason and an unknown reason.
	/// CannotAttackForUnknownReason is a separate literal to return when no other attack key fits.
	/// </summary>
	public static StaticString CannotAttackUnderEnemyInfluence = new StaticString("CannotAttackUnderEnemyInfluence");

	public static StaticString CannotAttackForDiplomaticReason = new StaticString("CannotAttackForDiplomaticReason");

	public static StaticString CannotAttackForUnknownReason = new StaticString("CannotAttackForUnknownReason");

	public static StaticString CannotDoThisWhenAtWar = new StaticString("CannotDoThisWhenAtWar");

	/// <summary>
	/// CannotConvertRoots, CannotRaidSystem and its contextual diplomacy variant each name a
	/// different refused action.
	/// </summary>
	public static StaticString CannotConvertRoots = new StaticString("CannotConvertRoots");

	public static StaticString CannotRaidSystem = new StaticString("CannotRaidSystem");

	public static StaticString CannotRaidSystemBecauseContextualDiplomacy = new StaticString("CannotRaidSystemBecauseContextualDiplomacy");

	/// <summary>
	/// FleetLogisticsModulesFull, SystemResourcesEmpty and SystemIsAlreadyBeingLeeched each name a
	/// different state that stops the next action on a system.
	/// </summary>
	public static StaticString FleetLogisticsModulesFull = new StaticString("FleetLogisticsModulesFull");

	public static StaticString SystemResourcesEmpty = new StaticString("SystemResourcesEmpty");

	public static StaticString SystemIsAlreadyBeingLeeched = new StaticString("SystemIsAlreadyBeingLeeched");

	/// <summary>
	/// The movement keys separate an unknown next node, two diplomacy reasons, a path the player
	/// cannot see, a missing free movement and zero movement points. The two
	/// DiplomacyPreventsPassing keys differ only by the Revealed suffix and are separate literals.
	/// </summary>
	public static StaticString NextNodeUnknown = new StaticString("NextNodeUnknown");

	public static StaticString DiplomacyPreventsPassing = new StaticString("DiplomacyPreventsPassing");

	public static StaticString DiplomacyPreventsPassingBecauseRevealed = new StaticString("DiplomacyPreventsPassingBecauseRevealed");

	public static StaticString CannotSeeValidPath = new StaticString("CannotSeeValidPath");

	public static StaticString NeedFreeMovement = new StaticString("NeedFreeMovement");

	public static StaticString NoMovementPoints = new StaticString("NoMovementPoints");

	/// <summary>
	/// The request and war keys name the relation a diplomatic request needs: the galaxy view, an
	/// alliance, a war with the empire, or no alliance with it.
	/// </summary>
	public static StaticString RequestNotInGalaxyView = new StaticString("RequestNotInGalaxyView");

	public static StaticString RequestEmpireNotInAnAlliance = new StaticString("RequestEmpireNotInAnAlliance");

	public static StaticString NotAtWarWithEmpire = new StaticString("NotAtWarWithEmpire");

	public static StaticString InAllianceWithEmpire = new StaticString("InAllianceWithEmpire");

	/// <summary>
	/// The three ForcedTruce keys separate a threshold, a cooldown and a truce already pending.
	/// ThresholdNotMet below is a separate, unprefixed key.
	/// </summary>
	public static StaticString ForcedTruceThreshold = new StaticString("ForcedTruceThreshold");

	public static StaticString ForcedTruceCooldown = new StaticString("ForcedTruceCooldown");

	public static StaticString ForcedTruceAlreadyPending = new StaticString("ForcedTruceAlreadyPending");

	public static StaticString DemandAlreadyInProgress = new StaticString("DemandAlreadyInProgress");

	public static StaticString ThresholdNotMet = new StaticString("ThresholdNotMet");

	/// <summary>
	/// The alliance keys name each way joining or forming an alliance can fail: already a member,
	/// too few players, full, or premade. AllianceLocked further down is another literal.
	/// </summary>
	public static StaticString EmpireAlreadyInAnAlliance = new StaticString("EmpireAlreadyInAnAlliance");

	public static StaticString NotEnoughPlayersForAlliance = new StaticString("NotEnoughPlayersForAlliance");

	public static StaticString AllianceIsFull = new StaticString("AllianceIsFull");

	public static StaticString AllianceIsPremade = new StaticString("AllianceIsPremade");

	/// <summary>
	/// OtherEmpireCannotReceiveResource, PrerequisitesNotMet and MarketplaceNotAccessible are
	/// general keys that sit between the diplomacy and system runs.
	/// </summary>
	public static StaticString OtherEmpireCannotReceiveResource = new StaticString("OtherEmpireCannotReceiveResource");

	public static StaticString PrerequisitesNotMet = new StaticString("PrerequisitesNotMet");

	public static StaticString MarketplaceNotAccessible = new StaticString("MarketplaceNotAccessible");

	/// <summary>
	/// These keys name missing sources or full capacities on systems. ManpowerFull and
	/// SystemPopulationFull are separate keys for two different limits.
	/// </summary>
	public static StaticString NoOpponentOutposts = new StaticString("NoOpponentOutposts");

	public static StaticString NoAdjacentColonizedStarSystem = new StaticString("NoAdjacentColonizedStarSystem");

	public static StaticString ManpowerFull = new StaticString("ManpowerFull");

	public static StaticString SystemGrowthEmpty = new StaticString("SystemGrowthEmpty");

	public static StaticString SystemPopulationFull = new StaticString("SystemPopulationFull");

	/// <summary>
	/// The two deposit keys separate planets not owned at all from planets partly owned.
	/// </summary>
	public static StaticString DepositPlanetsNotOwnedAtAll = new StaticString("DepositPlanetsNotOwnedAtAll");

	public static StaticString DepositPlanetsPartiallyOwned = new StaticString("DepositPlanetsPartiallyOwned");

	/// <summary>
	/// BuyoutOutpostBlockedBecauseOfInfluence and BuyoutSystemImpossible name buyout failures other
	/// than cost, kept apart from the CannotAfford family at the top.
	/// </summary>
	public static StaticString BuyoutOutpostBlockedBecauseOfInfluence = new StaticString("BuyoutOutpostBlockedBecauseOfInfluence");

	public static StaticString BuyoutSystemImpossible = new StaticString("BuyoutSystemImpossible");

	/// <summary>
	/// The minor faction quest keys separate a quest already running from no quest being available.
	/// </summary>
	public static StaticString MinorFactionQuestAlreadyInProgress = new StaticString("MinorFactionQuestAlreadyInProgress");

	public static StaticString NoMinorFactionQuestAvailable = new StaticString("NoMinorFactionQuestAvailable");

	/// <summary>
	/// NoTradableSelected and TransactionInProgress name the two states, nothing picked and a
	/// transaction running, that block a new trade.
	/// </summary>
	public static StaticString NoTradableSelected = new StaticString("NoTradableSelected");

	public static StaticString TransactionInProgress = new StaticString("TransactionInProgress");

	/// <summary>
	/// The four Spaceport keys each name one reason a transfer cannot go ahead: no destination,
	/// blockade, siege, or a destination that is a position. Each is its own literal.
	/// </summary>
	public static StaticString SpaceportNoDestination = new StaticString("SpaceportNoDestination");

	public static StaticString SpaceportUnderBlockade = new StaticString("SpaceportUnderBlockade");

	public static StaticString SpaceportUnderSege = new StaticString("SpaceportUnderSege");

	public static StaticString SpaceportDestinationIsPosition = new StaticString("SpaceportDestinationIsPosition");

	/// <summary>
	/// The government keys separate an empty selection, a cooldown and a lock. The two deck keys
	/// after them cover a card already in the deck and a deck with no changes.
	/// </summary>
	public static StaticString GovernmentSelectionEmpty = new StaticString("GovernmentSelectionEmpty");

	public static StaticString GovernmentChangeCooldown = new StaticString("GovernmentChangeCooldown");

	public static StaticString GovernmentChangeLocked = new StaticString("GovernmentChangeLocked");

	public static StaticString BattlePlayCardAlreadyInDeck = new StaticString("BattlePlayCardAlreadyInDeck");

	public static StaticString NoChangesDeck = new StaticString("NoChangesDeck");

	/// <summary>
	/// CannotColonizeSystem, CannotConvertSystem and CannotColonizePlanet are general refusals,
	/// separate from the reason-specific colonization keys above.
	/// </summary>
	public static StaticString CannotColonizeSystem = new StaticString("CannotColonizeSystem");

	public static StaticString CannotConvertSystem = new StaticString("CannotConvertSystem");

	public static StaticString CannotColonizePlanet = new StaticString("CannotColonizePlanet");

	/// <summary>
	/// NoPreviousPosition and DifferentPreviousPositions separate having no earlier position from a
	/// selection whose earlier positions disagree.
	/// </summary>
	public static StaticString NoPreviousPosition = new StaticString("NoPreviousPosition");

	public static StaticString DifferentPreviousPositions = new StaticString("DifferentPreviousPositions");

	/// <summary>
	/// The population keys go from no population, to no valid population, to no representatives on
	/// a system. Each is a different key.
	/// </summary>
	public static StaticString NoPopulationOnSystem = new StaticString("NoPopulationOnSystem");

	public static StaticString NoValidPopulationOnSystem = new StaticString("NoValidPopulationOnSystem");

	public static StaticString NoRepresentativesOnSystem = new StaticString("NoRepresentativesOnSystem");

	/// <summary>
	/// The destruction keys separate an already destroyed planet, influenced and owned planets, the
	/// player's own system or planet, an indestructible planet and a quest planet.
	/// DestructionWeaponCharging names a refusal caused by timing rather than by the target.
	/// </summary>
	public static StaticString PlanetAlreadyDestroyed = new StaticString("PlanetAlreadyDestroyed");

	public static StaticString CannotDestroyInfluencedPlanets = new StaticString("CannotDestroyInfluencedPlanets");

	public static StaticString CannotDestroyOwnedPlanets = new StaticString("CannotDestroyOwnedPlanets");

	public static StaticString CannotDestroyYourOwnSystem = new StaticString("CannotDestroyYourOwnSystem");

	public static StaticString CannotDestroyYourOwnPlanet = new StaticString("CannotDestroyYourOwnPlanet");

	public static StaticString PlanetCannotBeDestroyed = new StaticString("PlanetCannotBeDestroyed");

	public static StaticString QuestPlanetCannotBeDestroyed = new StaticString("QuestPlanetCannotBeDestroyed");

	public static StaticString DestructionWeaponCharging = new StaticString("DestructionWeaponCharging");

	/// <summary>
	/// TimeBubbleAlreadyPresent and its contextual diplomacy variant are the two time bubble
	/// refusals, each with its own key.
	/// </summary>
	public static StaticString TimeBubbleAlreadyPresent = new StaticString("TimeBubbleAlreadyPresent");

	public static StaticString TimeBubbleCannotBePlacedBecauseContextualDiplomacy = new StaticString("TimeBubbleCannotBePlacedBecauseContextualDiplomacy");

	/// <summary>
	/// The root keys cover a target already rooted, a missing connection to the root network, an
	/// enemy target, colonize and army variants, a diplomacy block, and rooting or decay already
	/// under way.
	/// </summary>
	public static StaticString AlreadyRooted = new StaticString("AlreadyRooted");

	public static StaticString NotConnectedToRootNetwork = new StaticString("NotConnectedToRootNetwork");

	public static StaticString CannotRootEnemy = new StaticString("CannotRootEnemy");

	public static StaticString CannotRootColonize = new StaticString("CannotRootColonize");

	public static StaticString CannotRootColonizeArmy = new StaticString("CannotRootColonizeArmy");

	public static StaticString CannotRootEmpireBecauseContextualDiplomacy = new StaticString("CannotRootEmpireBecauseContextualDiplomacy");

	public static StaticString IsRooting = new StaticString("IsRooting");

	public static StaticString RootIsDecaying = new StaticString("RootIsDecaying");

	/// <summary>
	/// These action keys name a still-living automated fleet, an action already in progress, no
	/// valid destination and no selection.
	/// </summary>
	public static StaticString PreviousAutomatedFleetStillAlive = new StaticString("PreviousAutomatedFleetStillAlive");

	public static StaticString ActionAlreadyInProgress = new StaticString("ActionAlreadyInProgress");

	public static StaticString NoValidDestination = new StaticString("NoValidDestination");

	public static StaticString NoSelection = new StaticString("NoSelection");

	/// <summary>
	/// The mod keys separate configuration, a missing Steam client and unchanged mods from
	/// active-state conflicts. The conversion and standalone already-active keys are separate
	/// literals from ModAlreadyActive.
	/// </summary>
	public static StaticString ModConfigurationInvalid = new StaticString("ModConfigurationInvalid");

	public static StaticString SteamNotRunning = new StaticString("SteamNotRunning");

	public static StaticString NoChangesMods = new StaticString("NoChangesMods");

	public static StaticString ModAlreadyActive = new StaticString("ModAlreadyActive");

	public static StaticString ModConversionAlreadyActive = new StaticString("ModConversionAlreadyActive");

	public static StaticString ModStandaloneAlreadyActive = new StaticString("ModStandaloneAlreadyActive");

	/// <summary>
	/// The workshop keys cover an existing upload, a download in progress, and update and upload
	/// errors, each with its own literal.
	/// </summary>
	public static StaticString ModAlreadyExistsInWorkshop = new StaticString("ModAlreadyExistsInWorkshop");

	public static StaticString ModIsDownloading = new StaticString("ModIsDownloading");

	public static StaticString ModUpdateError = new StaticString("ModUpdateError");

	public static StaticString ModUploadError = new StaticString("ModUploadError");

	/// <summary>
	/// The faction keys separate a random faction, an uneditable faction and a session where custom
	/// factions are not allowed.
	/// </summary>
	public static StaticString CannotCustomizeRandomFaction = new StaticString("CannotCustomizeRandomFaction");

	public static StaticString CannotEditFaction = new StaticString("CannotEditFaction");

	public static StaticString CustomFactionsNotAllowed = new StaticString("CustomFactionsNotAllowed");

	/// <summary>
	/// The session keys name the state a request needs: ready, in game, not in a multiplayer
	/// session, hosting, in the TurnMain state, or not saving.
	/// </summary>
	public static StaticString NotReady = new StaticString("NotReady");

	public static StaticString NotInGame = new StaticString("NotInGame");

	public static StaticString InMultiplayerSession = new StaticString("InMultiplayerSession");

	public static StaticString NotHostingSession = new StaticString("NotHostingSession");

	public static StaticString NotInStateTurnMain = new StaticString("NotInStateTurnMain");

	public static StaticString GameIsSaving = new StaticString("GameIsSaving");

	/// <summary>
	/// NoChangesDLC and DLCNotInstalled are separate from DLCNotAvailable at the top of the
	/// catalog, so each DLC condition is reported by its own key.
	/// </summary>
	public static StaticString NoChangesDLC = new StaticString("NoChangesDLC");

	public static StaticString DLCNotInstalled = new StaticString("DLCNotInstalled");

	public static StaticString CannotSearchCuriosityGuardian = new StaticString("CannotSearchCuriosityGuardian");

	/// <summary>
	/// IncompatibleWithModdingTools and RequiresModdingTools are opposite requirements, each kept
	/// as its own literal.
	/// </summary>
	public static StaticString IncompatibleWithModdingTools = new StaticString("IncompatibleWithModdingTools");

	public static StaticString RequiresModdingTools = new StaticString("RequiresModdingTools");

	public static StaticString OnlyOncePerTurn = new StaticString("OnlyOncePerTurn");

	public static StaticString CannotAddFactionTrait = new StaticString("CannotAddFactionTrait");

	/// <summary>
	/// The term keys separate an already selected diplomatic term from the contextual term states:
	/// already selected, on cooldown, missing its context, or with a dynamic effect already chosen.
	/// </summary>
	public static StaticString DiplomaticTermAlreadySelected = new StaticString("DiplomaticTermAlreadySelected");

	public static StaticString ContextualTermAlreadySelected = new StaticString("ContextualTermAlreadySelected");

	public static StaticString ContextualTermOnCooldown = new StaticString("ContextualTermOnCooldown");

	public static StaticString ContextualTermRequiresContext = new StaticString("ContextualTermRequiresContext");

	public static StaticString ContextualTermDynamicEffectAlreadyChosen = new StaticString("ContextualTermDynamicEffectAlreadyChosen");

	public static StaticString DemandIncomplete = new StaticString("DemandIncomplete");

	public static StaticString SuggestTerms = new StaticString("SuggestTerms");

	public static StaticString AllianceLocked = new StaticString("AllianceLocked");

	/// <summary>
	/// NoHomeSystem and NoHomeSystemForAction are separate literals, so code that should react to a
	/// missing home system in both cases must test both fields.
	/// </summary>
	public static StaticString NoHomeSystem = new StaticString("NoHomeSystem");

	public static StaticString NoHomeSystemForAction = new StaticString("NoHomeSystemForAction");

	/// <summary>
	/// The pirate and mark keys separate a destroyed argosy, an invalid contract, a target allied
	/// to pirates, no pirate fleets available, an already marked target, a wrong target kind, the
	/// player's own mark and an interrupted mark.
	/// </summary>
	public static StaticString ArgosyDestroyed = new StaticString("ArgosyDestroyed");

	public static StaticString ContractNoLongerValid = new StaticString("ContractNoLongerValid");

	public static StaticString TargetIsAlliedToPirates = new StaticString("TargetIsAlliedToPirates");

	public static StaticString NoPirateFleetsAvailableForTarget = new StaticString("NoPirateFleetsAvailableForTarget");

	public static StaticString TargetAlreadyMarked = new StaticString("TargetAlreadyMarked");

	public static StaticString CanOnlyMarkOtherMajorEmpireStarSystem = new StaticString("CanOnlyMarkOtherMajorEmpireStarSystem");

	public static StaticString CannotCancelOwnMark = new StaticString("CannotCancelOwnMark");

	public static StaticString MarkAlreadyInterrupted = new StaticString("MarkAlreadyInterrupted");

	/// <summary>
	/// The two guarding keys are mirror cases: a regular fleet meeting privateer guards, and a
	/// privateer fleet meeting regular guards.
	/// </summary>
	public static StaticString FleetIsNotPrivateersButPrivateersAreGuarding = new StaticString("FleetIsNotPrivateersButPrivateersAreGuarding");

	public static StaticString FleetIsPrivateersButRegularFleetsAreGuarding = new StaticString("FleetIsPrivateersButRegularFleetsAreGuarding");

	/// <summary>
	/// The mining probe keys separate the player's own probe from another empire's probe on the
	/// same spot.
	/// </summary>
	public static StaticString YouAlreadyHaveAMiningProbeHere = new StaticString("YouAlreadyHaveAMiningProbeHere");

	public static StaticString EmpireAlreadyHasAMiningProbeHere = new StaticString("EmpireAlreadyHasAMiningProbeHere");

	/// <summary>
	/// The terraforming and anomaly reduction keys come in planet and system pairs, four literals
	/// in all. Code that refuses at one level returns the key for that level.
	/// </summary>
	public static StaticString PlanetIsBeingTerraformed = new StaticString("PlanetIsBeingTerraformed");

	public static StaticString SystemIsBeingTerraformed = new StaticString("SystemIsBeingTerraformed");

	public static StaticString PlanetIsBeingAnomalyReduced = new StaticString("PlanetIsBeingAnomalyReduced");

	public static StaticString SystemIsBeingAnomalyReduced = new StaticString("SystemIsBeingAnomalyReduced");

	/// <summary>
	/// EnemyPreventsRetreat, CannotDestroyThisStarType and IonWaveIsOnCooldown each stand alone
	/// among their neighbours.
	/// </summary>
	public static StaticString EnemyPreventsRetreat = new StaticString("EnemyPreventsRetreat");

	public static StaticString CannotDestroyThisStarType = new StaticString("CannotDestroyThisStarType");

	public static StaticString IonWaveIsOnCooldown = new StaticString("IonWaveIsOnCooldown");

	/// <summary>
	/// NotEnoughHonor and TooMuchHonor name the two ends of an honor requirement.
	/// HonorBoundPirateInteraction is a third, separate key.
	/// </summary>
	public static StaticString NotEnoughHonor = new StaticString("NotEnoughHonor");

	public static StaticString TooMuchHonor = new StaticString("TooMuchHonor");

	public static StaticString HonorBoundPirateInteraction = new StaticString("HonorBoundPirateInteraction");

	/// <summary>
	/// The three Juggernaut keys separate no specialization available, one already ongoing, and one
	/// ongoing.
	/// </summary>
	public static StaticString NoJuggernautSpecializationAvailable = new StaticString("NoJuggernautSpecializationAvailable");

	public static StaticString JuggernautSpecializationAlreadyOngoing = new StaticString("JuggernautSpecializationAlreadyOngoing");

	public static StaticString JuggernautSpecializationOngoing = new StaticString("JuggernautSpecializationOngoing");

	/// <summary>
	/// The hacking run is the largest in the catalog. It starts with self targeting and own
	/// systems, an invalid path, an already hacked target and missing processing power.
	/// </summary>
	public static StaticString HackingOnSelf = new StaticString("HackingOnSelf");

	public static StaticString HackingOwnSystem = new StaticString("HackingOwnSystem");

	public static StaticString HackingPathInvalid = new StaticString("HackingPathInvalid");

	public static StaticString TargetAlreadyHacked = new StaticString("TargetAlreadyHacked");

	public static StaticString NotEnoughProcessingPower = new StaticString("NotEnoughProcessingPower");

	/// <summary>
	/// The program target keys come in pairs of opposite rules: a colony or a hacking operation as
	/// target, and owning or not owning the target.
	/// </summary>
	public static StaticString ProgramTargetMustBeAColony = new StaticString("ProgramTargetMustBeAColony");

	public static StaticString ProgramTargetMustBeAHackingOperation = new StaticString("ProgramTargetMustBeAHackingOperation");

	public static StaticString MustOwnProgramTarget = new StaticString("MustOwnProgramTarget");

	public static StaticString MustNotOwnProgramTarget = new StaticString("MustNotOwnProgramTarget");

	/// <summary>
	/// The reroute keys separate missing inputs, an unchanged path and a node visited twice. The
	/// two ProgramAlreadyPresent keys differ by node and by operation.
	/// </summary>
	public static StaticString RerouteRequiresPathAndTarget = new StaticString("RerouteRequiresPathAndTarget");

	public static StaticString RerouteUsingSamePath = new StaticString("RerouteUsingSamePath");

	public static StaticString CannotHackThroughSameNodeTwice = new StaticString("CannotHackThroughSameNodeTwice");

	public static StaticString ProgramAlreadyPresentOnThisNode = new StaticString("ProgramAlreadyPresentOnThisNode");

	public static StaticString ProgramAlreadyPresentOnThisOperation = new StaticString("ProgramAlreadyPresentOnThisOperation");

	/// <summary>
	/// The cancel and reroute refusals each name one program kind that cannot be cancelled or
	/// rerouted.
	/// </summary>
	public static StaticString CannotManuallyCancelAttackPrograms = new StaticString("CannotManuallyCancelAttackPrograms");

	public static StaticString CannotCancelTimedProgram = new StaticString("CannotCancelTimedProgram");

	public static StaticString CannotRerouteTrace = new StaticString("CannotRerouteTrace");

	public static StaticString CannotRerouteWaintingForOutcomeProgram = new StaticString("CannotRerouteWaintingForOutcomeProgram");

	/// <summary>
	/// NoOperationPassesThroughThisNode and NoOperationActiveOnThisNode are separate keys for a
	/// node that lies on no path and a node with nothing running.
	/// </summary>
	public static StaticString NoOperationPassesThroughThisNode = new StaticString("NoOperationPassesThroughThisNode");

	public static StaticString NoOperationActiveOnThisNode = new StaticString("NoOperationActiveOnThisNode");

	/// <summary>
	/// Count capped and outcome level too low are separate limits on hacking, each with its own
	/// literal.
	/// </summary>
	public static StaticString HackingOperationCountCapped = new StaticString("HackingOperationCountCapped");

	public static StaticString HackingOutcomeLevelTooLow = new StaticString("HackingOutcomeLevelTooLow");

	public static StaticString NoHeroOnSystem = new StaticString("NoHeroOnSystem");

	/// <summary>
	/// The outcome selection keys separate hacking outcomes from trace outcomes, and the system
	/// level from the other operation or this operation.
	/// </summary>
	public static StaticString HackingOutcomeIsBeingSelectedOnSystem = new StaticString("HackingOutcomeIsBeingSelectedOnSystem");

	public static StaticString AnotherHackingOutcomeIsBeingSelected = new StaticString("AnotherHackingOutcomeIsBeingSelected");

	public static StaticString TraceOutcomeIsBeingSelectedOnSystem = new StaticString("TraceOutcomeIsBeingSelectedOnSystem");

	public static StaticString TraceOutcomeIsBeingSelectedAgainstThisOperation = new StaticString("TraceOutcomeIsBeingSelectedAgainstThisOperation");

	/// <summary>
	/// FleetCannotMove, AlreadyKnowThesePrograms and TargetMothershipIsUnreachable follow the
	/// selection keys within the hacking run.
	/// </summary>
	public static StaticString FleetCannotMove = new StaticString("FleetCannotMove");

	public static StaticString AlreadyKnowThesePrograms = new StaticString("AlreadyKnowThesePrograms");

	public static StaticString TargetMothershipIsUnreachable = new StaticString("TargetMothershipIsUnreachable");

	/// <summary>
	/// The operation cancel keys cover a node that forbids cancelling, trace operations, and cancel
	/// cost. CannotAffordOperationCancel sits here rather than with the CannotAfford family at the
	/// top.
	/// </summary>
	public static StaticString CannotCancelOperationsFromThisNode = new StaticString("CannotCancelOperationsFromThisNode");

	public static StaticString CannotCancelTraceOperations = new StaticString("CannotCancelTraceOperations");

	public static StaticString CannotAffordOperationCancel = new StaticString("CannotAffordOperationCancel");

	/// <summary>
	/// MinorEmpireHasNoSuzerain and YouAreMinorEmpireSuzerain name the two suzerain cases, each
	/// with its own key.
	/// </summary>
	public static StaticString MinorEmpireHasNoSuzerain = new StaticString("MinorEmpireHasNoSuzerain");

	public static StaticString YouAreMinorEmpireSuzerain = new StaticString("YouAreMinorEmpireSuzerain");

	public static StaticString NoAvailablePrograms = new StaticString("NoAvailablePrograms");

	public static StaticString TracesDontStartWhenFrozen = new StaticString("TracesDontStartWhenFrozen");

	/// <summary>
	/// The backdoor keys separate destruction by the player's own programs, destruction by another
	/// empire, an existing backdoor and creation blocked by an enemy program.
	/// </summary>
	public static StaticString BackdoorIsBeingDestroyedByYourPrograms = new StaticString("BackdoorIsBeingDestroyedByYourPrograms");

	public static StaticString BackdoorIsBeingDestroyedByOtherEmpire = new StaticString("BackdoorIsBeingDestroyedByOtherEmpire");

	public static StaticString BackdoorAlreadyExistsHere = new StaticString("BackdoorAlreadyExistsHere");

	public static StaticString BackdoorCreationBlockedByEnemyProgram = new StaticString("BackdoorCreationBlockedByEnemyProgram");

	/// <summary>
	/// The blackout keys separate the player's system, a known enemy system, an unknown enemy
	/// system, and a warning that the action itself would black out the player's system.
	/// </summary>
	public static StaticString SystemIsBlackedOut = new StaticString("SystemIsBlackedOut");

	public static StaticString EnemySystemIsBlackedOut = new StaticString("EnemySystemIsBlackedOut");

	public static StaticString EnemyUnknownSystemIsBlackedOut = new StaticString("EnemyUnknownSystemIsBlackedOut");

	public static StaticString ActionWillCauseBlackoutOnYourSystem = new StaticString("ActionWillCauseBlackoutOnYourSystem");

	/// <summary>
	/// CannotHackBecauseContextualDiplomacy is the hacking member of the ContextualDiplomacy keys.
	/// CannotHackLesserEmpire is a separate hacking refusal.
	/// </summary>
	public static StaticString CannotHackBecauseContextualDiplomacy = new StaticString("CannotHackBecauseContextualDiplomacy");

	public static StaticString CannotHackLesserEmpire = new StaticString("CannotHackLesserEmpire");

	/// <summary>
	/// The rename keys each name one system or node kind that cannot be renamed: hidden, ghost,
	/// special or enemy.
	/// </summary>
	public static StaticString CannotRenameHiddenSystem = new StaticString("CannotRenameHiddenSystem");

	public static StaticString CannotRenameGhostSystem = new StaticString("CannotRenameGhostSystem");

	public static StaticString CannotRenameSpecialNode = new StaticString("CannotRenameSpecialNode");

	public static StaticString CannotRenameEnemySystem = new StaticString("CannotRenameEnemySystem");

	/// <summary>
	/// The traitor keys separate no eligible population, none at all, none on a system, none on an
	/// empire, and none on a planet. TraitorsAlreadyKilledThisTurn adds a per-turn limit.
	/// </summary>
	public static StaticString NoTraitorablePopulation = new StaticString("NoTraitorablePopulation");

	public static StaticString NoTraitors = new StaticString("NoTraitors");

	public static StaticString NoTraitorsOnSystem = new StaticString("NoTraitorsOnSystem");

	public static StaticString NoTraitorsOnEmpire = new StaticString("NoTraitorsOnEmpire");

	public static StaticString NoPopulationOnPlanet = new StaticString("NoPopulationOnPlanet");

	public static StaticString NoEnemyTraitorsAndYouKnowIt = new StaticString("NoEnemyTraitorsAndYouKnowIt");

	public static StaticString TraitorsAlreadyKilledThisTurn = new StaticString("TraitorsAlreadyKilledThisTurn");

	/// <summary>
	/// The probe and beacon keys pair each placement rule with its own literal: one detection probe
	/// per node, beacons only on special or empty nodes, and at most one beacon per node.
	/// </summary>
	public static StaticString NodeAlreadyHasADetectionProbe = new StaticString("NodeAlreadyHasADetectionProbe");

	public static StaticString MustPlaceBeaconOnSpecialNode = new StaticString("MustPlaceBeaconOnSpecialNode");

	public static StaticString NoMoreThanOneBeaconPerNode = new StaticString("NoMoreThanOneBeaconPerNode");

	public static StaticString MustPlaceBeaconOnEmptySystem = new StaticString("MustPlaceBeaconOnEmptySystem");

	/// <summary>
	/// The displace keys separate an empty system, a system that needs a beacon, and the
	/// once-per-turn limit.
	/// </summary>
	public static StaticString MustDisplaceOnEmptySystem = new StaticString("MustDisplaceOnEmptySystem");

	public static StaticString MustDisplaceOnSystemWithBeacon = new StaticString("MustDisplaceOnSystemWithBeacon");

	public static StaticString CanOnlyDisplaceOncePerTurn = new StaticString("CanOnlyDisplaceOncePerTurn");

	/// <summary>
	/// The ghost keys cover capture, traitors needed on a colony, lost systems, no ghostable
	/// planet, and ghosts revealed by an operation. NoStealableTechnologyFound sits among them as a
	/// separate key.
	/// </summary>
	public static StaticString CannotCaptureGhosts = new StaticString("CannotCaptureGhosts");

	public static StaticString GhostOnColonyRequiresTraitors = new StaticString("GhostOnColonyRequiresTraitors");

	public static StaticString CannotPlaceGhostOnLostSystem = new StaticString("CannotPlaceGhostOnLostSystem");

	public static StaticString NoGhostablePlanetFound = new StaticString("NoGhostablePlanetFound");

	public static StaticString NoStealableTechnologyFound = new StaticString("NoStealableTechnologyFound");

	public static StaticString CannotSelectGhostsRevealedByOperation = new StaticString("CannotSelectGhostsRevealedByOperation");

	/// <summary>
	/// The closing keys each stand alone: no reclaimable system, an action that cannot be
	/// cancelled, a special node category that refuses beacons, a warning that discovered fleets
	/// cannot move, and a docking fleet.
	/// </summary>
	public static StaticString NoReclaimableSystemHere = new StaticString("NoReclaimableSystemHere");

	public static StaticString CannotCancelThisAction = new StaticString("CannotCancelThisAction");

	public static StaticString CannotPlaceBeaconOnThisSpecialNodeCategory = new StaticString("CannotPlaceBeaconOnThisSpecialNodeCategory");

	public static StaticString WarningDiscoveredFleetsCannotMove = new StaticString("WarningDiscoveredFleetsCannotMove");

	public static StaticString FleetIsDocking = new StaticString("FleetIsDocking");

	/// <summary>
	/// CannotSellQuestHero and TutorialDisabledInMultiplayer close the catalog. A new key can be
	/// added anywhere as another field with its own literal, since no field depends on its
	/// position.
	/// </summary>
	public static StaticString CannotSellQuestHero = new StaticString("CannotSellQuestHero");

	public static StaticString TutorialDisabledInMultiplayer = new StaticString("TutorialDisabledInMultiplayer");
}
