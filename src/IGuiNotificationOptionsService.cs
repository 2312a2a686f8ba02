/*
 * Declares the auto-popup toggles for GUI notifications: one read-write bool per notification
 * kind, named AutoPopupNotification followed by that kind. Each property carries an
 * OptionTypeToggle attribute whose key string matches the property name in all but one case. An
 * early block of toggles also carries OptionTypeConstrained. Besides the typed properties,
 * GetAutoPopupStatus and SetAutoPopupStatus read and write a status by notification name, giving a
 * string-keyed path for callers that only hold a name at run time.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

/// <summary>
/// Every member except the last two is a bool property with both get and set, so an implementing
/// class must make each toggle writable as well as readable. The interface gives no default values,
/// so each toggle's initial state is chosen by the implementer.
/// </summary>
public interface IGuiNotificationOptionsService : IService
{
	/// <summary>
	/// The toggles from here through AutoPopupNotificationImportantHackingStatusChanged pair
	/// OptionTypeToggle with OptionTypeConstrained and an empty argument.
	/// AutoPopupNotificationRemainsSpawned, in the middle of that run, is the one exception and has
	/// the toggle attribute only.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationEmpireFreeSuperColonization")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationEmpireFreeSuperColonization
	{
		get;
		set;
	}

	/// <summary>
	/// The four pirate-related toggles that start here are separate properties, so each popup kind
	/// can be kept or silenced without touching the others.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationSystemMarkedByPirates")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationSystemMarkedByPirates
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPirateMissionReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationPirateMissionReport
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPiratePeaceExpired")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationPiratePeaceExpired
	{
		get;
		set;
	}

	/// <summary>
	/// Victim report and attack report are two independent toggles, so the popup for one side can
	/// be turned off while the other stays on.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationObliteratorVictimReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationObliteratorVictimReport
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationObliteratorAttackReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationObliteratorAttackReport
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationIonWaveReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationIonWaveReport
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationJuggernautLocalActionEnded")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationJuggernautLocalActionEnded
	{
		get;
		set;
	}

	/// <summary>
	/// Unlike its neighbours above and below, this toggle has no OptionTypeConstrained attribute,
	/// so any handling keyed to that attribute does not apply to it.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationRemainsSpawned")]
	bool AutoPopupNotificationRemainsSpawned
	{
		get;
		set;
	}

	/// <summary>
	/// Outcome selection and outcome applied are separate properties, so hiding one of these popups
	/// leaves the other unchanged. The ground battle toggles further down repeat the same split.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationHackingOperationOutcomeSelection")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationHackingOperationOutcomeSelection
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHackingOperationOutcomeApplied")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationHackingOperationOutcomeApplied
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationResourcesStolenFromPirates")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationResourcesStolenFromPirates
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHiddenHomeSystemDetected")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationHiddenHomeSystemDetected
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHackingBeaconCreationFailed")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationHackingBeaconCreationFailed
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationDisplacementReport")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationDisplacementReport
	{
		get;
		set;
	}

	/// <summary>
	/// Lost system, lost planet and discovered-on-owned-system are three distinct toggles rather
	/// than one shared switch.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationGhostSystemLost")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationGhostSystemLost
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGhostPlanetLost")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationGhostPlanetLost
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGhostSystemDiscoveredOnOwnedSystem")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationGhostSystemDiscoveredOnOwnedSystem
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHackingOperationLeftUnassigned")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationHackingOperationLeftUnassigned
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationImportantHackingStatusChanged")]
	[OptionTypeConstrained("")]
	bool AutoPopupNotificationImportantHackingStatusChanged
	{
		get;
		set;
	}

	/// <summary>
	/// From here to the end of the property list, toggles carry only OptionTypeToggle, and none has
	/// OptionTypeConstrained.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationAcademyColonized")]
	bool AutoPopupNotificationAcademyColonized
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAcademyDiscovered")]
	bool AutoPopupNotificationAcademyDiscovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAcademyLevelup")]
	bool AutoPopupNotificationAcademyLevelup
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAllianceUpdate")]
	bool AutoPopupNotificationAllianceUpdate
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAnarchyStarted")]
	bool AutoPopupNotificationAnarchyStarted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAutomatedFleetLost")]
	bool AutoPopupNotificationAutomatedFleetLost
	{
		get;
		set;
	}

	/// <summary>
	/// Imminent and report are two toggles, so the popup before the event and the popup after it
	/// are controlled independently.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationBailiffImminent")]
	bool AutoPopupNotificationBailiffImminent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationBailiffReport")]
	bool AutoPopupNotificationBailiffReport
	{
		get;
		set;
	}

	/// <summary>
	/// Setup and report are independent toggles, so one can be kept and the other silenced.
	/// AutoPopupNotificationGroundBattleSetup and AutoPopupNotificationGroundBattleReport repeat
	/// this pair for ground battles.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationBattleSetup")]
	bool AutoPopupNotificationBattleSetup
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationBattleReport")]
	bool AutoPopupNotificationBattleReport
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationColonizationFailed")]
	bool AutoPopupNotificationColonizationFailed
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationConstellationOwnerChanged")]
	bool AutoPopupNotificationConstellationOwnerChanged
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationConstructionsCompleted")]
	bool AutoPopupNotificationConstructionsCompleted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationConstructionQueueEmpty")]
	bool AutoPopupNotificationConstructionQueueEmpty
	{
		get;
		set;
	}

	/// <summary>
	/// Cancelled, started and updated each get their own toggle, so turning off updates does not
	/// stop the started or cancelled popups.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeCancelled")]
	bool AutoPopupNotificationContextualDiplomaticExchangeCancelled
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeStarted")]
	bool AutoPopupNotificationContextualDiplomaticExchangeStarted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationContextualDiplomaticExchangeUpdated")]
	bool AutoPopupNotificationContextualDiplomaticExchangeUpdated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationCuriosityDiscovered")]
	bool AutoPopupNotificationCuriosityDiscovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationCuriosityFailed")]
	bool AutoPopupNotificationCuriosityFailed
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationCuriosityGuardian")]
	bool AutoPopupNotificationCuriosityGuardian
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationDiplomaticContractStateChange")]
	bool AutoPopupNotificationDiplomaticContractStateChange
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationDiplomaticMoodMessage")]
	bool AutoPopupNotificationDiplomaticMoodMessage
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationDiplomaticRelationChange")]
	bool AutoPopupNotificationDiplomaticRelationChange
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationEnemyAutomatedFleetsDestroyed")]
	bool AutoPopupNotificationEnemyAutomatedFleetsDestroyed
	{
		get;
		set;
	}

	/// <summary>
	/// Answered and proposed are separate toggles, so a player can see proposals pop up while
	/// answers stay quiet, or the reverse.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationForceTruceAnswered")]
	bool AutoPopupNotificationForceTruceAnswered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationForceTruceProposed")]
	bool AutoPopupNotificationForceTruceProposed
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationForcedLawActivated")]
	bool AutoPopupNotificationForcedLawActivated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationElectionSurvey")]
	bool AutoPopupNotificationElectionSurvey
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationEmpireCancelledAttackRestriction")]
	bool AutoPopupNotificationEmpireCancelledAttackRestriction
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationEmpireEliminated")]
	bool AutoPopupNotificationEmpireEliminated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationEmpireIntroduction")]
	bool AutoPopupNotificationEmpireIntroduction
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationFleetFinishedAutoExplore")]
	bool AutoPopupNotificationFleetFinishedAutoExplore
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationFleetFinishedSleep")]
	bool AutoPopupNotificationFleetFinishedSleep
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGalaxyDiscoveryMilestoneReached")]
	bool AutoPopupNotificationGalaxyDiscoveryMilestoneReached
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGovernmentStarted")]
	bool AutoPopupNotificationGovernmentStarted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGroundBattleSetup")]
	bool AutoPopupNotificationGroundBattleSetup
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGroundBattleReport")]
	bool AutoPopupNotificationGroundBattleReport
	{
		get;
		set;
	}

	/// <summary>
	/// Together with GroundBattleAborted below, these make four ground battle toggles besides setup
	/// and report, each settable on its own.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationGroundBattleOutcomeSelection")]
	bool AutoPopupNotificationGroundBattleOutcomeSelection
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGroundBattleOutcomeApplied")]
	bool AutoPopupNotificationGroundBattleOutcomeApplied
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationGroundBattleAborted")]
	bool AutoPopupNotificationGroundBattleAborted
	{
		get;
		set;
	}

	/// <summary>
	/// The hero toggles that follow are all separate properties, so each hero event kind can be
	/// switched on its own.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationHeroInjured")]
	bool AutoPopupNotificationHeroInjured
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHeroLevelup")]
	bool AutoPopupNotificationHeroLevelup
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHeroRecovered")]
	bool AutoPopupNotificationHeroRecovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHeroRecruited")]
	bool AutoPopupNotificationHeroRecruited
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHeroRecruitment")]
	bool AutoPopupNotificationHeroRecruitment
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationHeroLeftUnassigned")]
	bool AutoPopupNotificationHeroLeftUnassigned
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationLawCancelled")]
	bool AutoPopupNotificationLawCancelled
	{
		get;
		set;
	}

	/// <summary>
	/// The key given to OptionTypeToggle reads KingOfTheHill, while the property is called
	/// MinigameObjectiveSecured. Code that expects the key and the property name to be equal cannot
	/// pair them here, so any rename of either side has to take that difference into account.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationKingOfTheHillObjectiveSecured")]
	bool AutoPopupNotificationMinigameObjectiveSecured
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationLuxuryDiscovered")]
	bool AutoPopupNotificationLuxuryDiscovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationLostRootsConnectivity")]
	bool AutoPopupNotificationLostRootsConnectivity
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationNewForeignOutpostOnRootedNode")]
	bool AutoPopupNotificationNewForeignOutpostOnRootedNode
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationLowEmpireManpower")]
	bool AutoPopupNotificationLowEmpireManpower
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMajorEmpireMet")]
	bool AutoPopupNotificationMajorEmpireMet
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMarketplaceEventStarted")]
	bool AutoPopupNotificationMarketplaceEventStarted
	{
		get;
		set;
	}

	/// <summary>
	/// The minor empire toggles from here through UnderInfluence each stand alone, so silencing one
	/// minor empire event does not silence the others.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationMinorEmpireMet")]
	bool AutoPopupNotificationMinorEmpireMet
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireRazed")]
	bool AutoPopupNotificationMinorEmpireRazed
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireDead")]
	bool AutoPopupNotificationMinorEmpireDead
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireIntegrated")]
	bool AutoPopupNotificationMinorEmpireIntegrated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireSuzerainChanged")]
	bool AutoPopupNotificationMinorEmpireSuzerainChanged
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMinorEmpireUnderInfluence")]
	bool AutoPopupNotificationMinorEmpireUnderInfluence
	{
		get;
		set;
	}

	/// <summary>
	/// Lost and reclaimed are two toggles, so the popup when the ship is lost and the popup when it
	/// is reclaimed are set independently.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationMothershipLost")]
	bool AutoPopupNotificationMothershipLost
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMothershipReclaimed")]
	bool AutoPopupNotificationMothershipReclaimed
	{
		get;
		set;
	}

	/// <summary>
	/// Begun and completed are separate toggles. AutoPopupNotificationNewDownloadableContent sits
	/// between them but is unrelated to the pair.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationNarrativeEventBegun")]
	bool AutoPopupNotificationNarrativeEventBegun
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationNewDownloadableContent")]
	bool AutoPopupNotificationNewDownloadableContent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationNarrativeEventCompleted")]
	bool AutoPopupNotificationNarrativeEventCompleted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationOutpostConcurrence")]
	bool AutoPopupNotificationOutpostConcurrence
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationOutpostToColony")]
	bool AutoPopupNotificationOutpostToColony
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPopulationAlmostLost")]
	bool AutoPopupNotificationPopulationAlmostLost
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPopulationBoostEnded")]
	bool AutoPopupNotificationPopulationBoostEnded
	{
		get;
		set;
	}

	/// <summary>
	/// The two deck toggles that start here are independent of each other.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationPlayDeckFreeCost")]
	bool AutoPopupNotificationPlayDeckFreeCost
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPlayDeckNewSlot")]
	bool AutoPopupNotificationPlayDeckNewSlot
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPopulationCollectionThresholdReached")]
	bool AutoPopupNotificationPopulationCollectionThresholdReached
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPopulationGained")]
	bool AutoPopupNotificationPopulationGained
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPopulationLost")]
	bool AutoPopupNotificationPopulationLost
	{
		get;
		set;
	}

	/// <summary>
	/// Begun and completed are independent here too, and the same pairing appears for metaplots
	/// further down.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationQuestBegun")]
	bool AutoPopupNotificationQuestBegun
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationQuestCompleted")]
	bool AutoPopupNotificationQuestCompleted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationDeedCompleted")]
	bool AutoPopupNotificationDeedCompleted
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationRebellionImminent")]
	bool AutoPopupNotificationRebellionImminent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationRebellionRogueFleetCreated")]
	bool AutoPopupNotificationRebellionRogueFleetCreated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationRootsColonized")]
	bool AutoPopupNotificationRootsColonized
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationSystemGainedFromInfluence")]
	bool AutoPopupNotificationSystemGainedFromInfluence
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationSystemLostToInfluence")]
	bool AutoPopupNotificationSystemLostToInfluence
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationSystemUnderInfluence")]
	bool AutoPopupNotificationSystemUnderInfluence
	{
		get;
		set;
	}

	/// <summary>
	/// Created, expired and unused form three separate toggles for the same feature, each switched
	/// on its own.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationTimeBubbleCreated")]
	bool AutoPopupNotificationTimeBubbleCreated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTimeBubbleExpired")]
	bool AutoPopupNotificationTimeBubbleExpired
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTimeBubbleUnused")]
	bool AutoPopupNotificationTimeBubbleUnused
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTechnologyNeeded")]
	bool AutoPopupNotificationTechnologyNeeded
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTechnologyUnlocked")]
	bool AutoPopupNotificationTechnologyUnlocked
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTechnologyStageUnlocked")]
	bool AutoPopupNotificationTechnologyStageUnlocked
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTradingHeadquarterUnlocked")]
	bool AutoPopupNotificationTradingHeadquarterUnlocked
	{
		get;
		set;
	}

	/// <summary>
	/// Discovered, owned and lost are three separate toggles for the same node kind.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationSpecialNodeDiscovered")]
	bool AutoPopupNotificationSpecialNodeDiscovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationSpecialNodeOwned")]
	bool AutoPopupNotificationSpecialNodeOwned
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationSpecialNodeLost")]
	bool AutoPopupNotificationSpecialNodeLost
	{
		get;
		set;
	}

	/// <summary>
	/// Victory imminent and alliance victory imminent are distinct toggles, so either popup can be
	/// silenced while the other stays active.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationVictoryImminent")]
	bool AutoPopupNotificationVictoryImminent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationAllianceVictoryImminent")]
	bool AutoPopupNotificationAllianceVictoryImminent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationUniquePlanetDiscovered")]
	bool AutoPopupNotificationUniquePlanetDiscovered
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMetaplotBegun")]
	bool AutoPopupNotificationMetaplotBegun
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationMetaplotFinished")]
	bool AutoPopupNotificationMetaplotFinished
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationFactionPactCancelled")]
	bool AutoPopupNotificationFactionPactCancelled
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationPirateEmpireEliminated")]
	bool AutoPopupNotificationPirateEmpireEliminated
	{
		get;
		set;
	}

	/// <summary>
	/// Locked from combat and reactivated are independent toggles, so the start and the end of the
	/// lock are controlled separately.
	/// </summary>
	[OptionTypeToggle("AutoPopupNotificationShipLockedFromCombat")]
	bool AutoPopupNotificationShipLockedFromCombat
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationShipLockedReactivated")]
	bool AutoPopupNotificationShipLockedReactivated
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationNewUnlockedContent")]
	bool AutoPopupNotificationNewUnlockedContent
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationFleetActionReady")]
	bool AutoPopupNotificationFleetActionReady
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationTradingBlockade")]
	bool AutoPopupNotificationTradingBlockade
	{
		get;
		set;
	}

	[OptionTypeToggle("AutoPopupNotificationInformationMessage")]
	bool AutoPopupNotificationInformationMessage
	{
		get;
		set;
	}

	/// <summary>
	/// Reads a toggle by its name instead of through a typed property, so callers that only know a
	/// notification name at run time can query it. The result for a name that matches no toggle is
	/// up to the implementation.
	/// </summary>
	bool GetAutoPopupStatus(string notificationName);

	/// <summary>
	/// Writes state to the toggle named notificationName. It is the string-keyed counterpart of the
	/// property setters above.
	/// </summary>
	void SetAutoPopupStatus(string notificationName, bool state);
}
