/*
 * Keeps one boolean per notification kind that decides whether that notification opens on its own,
 * and persists the flags in the application registry under a shared key prefix. Each public
 * property keeps its value in a private field and, on assignment, immediately writes it to the
 * registry through SaveToRegistry, so memory and storage change together. BindServices registers
 * the object as IGuiNotificationOptionsService and then reads each option for that interface back
 * out of the registry, passing the option's current value as the default. GetAutoPopupStatus and
 * SetAutoPopupStatus reach the same properties by name through reflection, and the private Check
 * methods ask whether a downloadable content tied to an option is accessible.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The flags follow one pattern: a private field whose initializer is the default, a public bool
/// property with the same name but an upper-case first letter, and a registry key made of
/// RegistryPathPrefix plus that property name. A field without an initializer starts false, so its
/// notification stays closed until the user turns it on or a stored true is loaded. Adding a flag
/// means adding all three pieces with matching spellings, because both reflection and the registry
/// rely on the name.
/// </summary>
public class GuiNotificationOptionsManager : Manager, IGuiNotificationOptionsService, IService
{
    /// <summary>
    /// Starts true; once set through its property, the value is stored at
    /// UserOptions/Notifications/AutoPopupNotificationEmpireFreeSuperColonization.
    /// </summary>
    private bool autoPopupNotificationEmpireFreeSuperColonization = true;

    private bool autoPopupNotificationSystemMarkedByPirates = true;

    private bool autoPopupNotificationPirateMissionReport = true;

    /// <summary>
    /// Has no initializer and so starts false; of the four flags whose Check method looks at
    /// DownloadableContent9.ReadOnlyName, it is the only one off by default.
    /// </summary>
    private bool autoPopupNotificationPiratePeaceExpired;

    /// <summary>
    /// ObliteratorVictimReport, ObliteratorAttackReport and IonWaveReport default to true and share
    /// one Check target, DownloadableContent16.ReadOnlyName, with JuggernautLocalActionEnded below.
    /// </summary>
    private bool autoPopupNotificationObliteratorVictimReport = true;

    private bool autoPopupNotificationObliteratorAttackReport = true;

    private bool autoPopupNotificationIonWaveReport = true;

    /// <summary>
    /// Starts false, unlike the three flags above it that share its Check target.
    /// </summary>
    private bool autoPopupNotificationJuggernautLocalActionEnded;

    private bool autoPopupNotificationRemainsSpawned = true;

    /// <summary>
    /// This flag and the ten after it, through ImportantHackingStatusChanged, all start true, and
    /// each has a Check method that asks about DownloadableContent18.ReadOnlyName.
    /// </summary>
    private bool autoPopupNotificationHackingOperationOutcomeSelection = true;

    private bool autoPopupNotificationHackingOperationOutcomeApplied = true;

    private bool autoPopupNotificationResourcesStolenFromPirates = true;

    private bool autoPopupNotificationHiddenHomeSystemDetected = true;

    private bool autoPopupNotificationHackingBeaconCreationFailed = true;

    private bool autoPopupNotificationDisplacementReport = true;

    private bool autoPopupNotificationGhostSystemLost = true;

    private bool autoPopupNotificationGhostPlanetLost = true;

    private bool autoPopupNotificationGhostSystemDiscoveredOnOwnedSystem = true;

    private bool autoPopupNotificationHackingOperationLeftUnassigned = true;

    private bool autoPopupNotificationImportantHackingStatusChanged = true;

    /// <summary>
    /// The three academy flags all start true, so those notifications open on their own until the
    /// user turns them off or BindServices loads a stored false.
    /// </summary>
    private bool autoPopupNotificationAcademyColonized = true;

    private bool autoPopupNotificationAcademyDiscovered = true;

    private bool autoPopupNotificationAcademyLevelup = true;

    private bool autoPopupNotificationAllianceUpdate = true;

    private bool autoPopupNotificationAnarchyStarted = true;

    private bool autoPopupNotificationAutomatedFleetLost = true;

    private bool autoPopupNotificationBailiffImminent = true;

    private bool autoPopupNotificationBailiffReport = true;

    private bool autoPopupNotificationBattleSetup = true;

    private bool autoPopupNotificationBattleReport = true;

    /// <summary>
    /// ColonizationFailed, ConstellationOwnerChanged and ConstructionsCompleted have no initializer
    /// and start false, while ConstructionQueueEmpty right after them starts true.
    /// </summary>
    private bool autoPopupNotificationColonizationFailed;

    private bool autoPopupNotificationConstellationOwnerChanged;

    private bool autoPopupNotificationConstructionsCompleted;

    private bool autoPopupNotificationConstructionQueueEmpty = true;

    private bool autoPopupNotificationContextualDiplomaticExchangeCancelled = true;

    private bool autoPopupNotificationContextualDiplomaticExchangeStarted = true;

    private bool autoPopupNotificationContextualDiplomaticExchangeUpdated = true;

    private bool autoPopupNotificationCuriosityDiscovered = true;

    private bool autoPopupNotificationCuriosityFailed;

    private bool autoPopupNotificationCuriosityGuardian = true;

    private bool autoPopupNotificationDiplomaticContractStateChange = true;

    private bool autoPopupNotificationDiplomaticMoodMessage = true;

    private bool autoPopupNotificationDiplomaticRelationChange = true;

    /// <summary>
    /// ElectionSurvey, EmpireCancelledAttackRestriction and EmpireEliminated all start false;
    /// EmpireIntroduction, the next one, starts true.
    /// </summary>
    private bool autoPopupNotificationElectionSurvey;

    private bool autoPopupNotificationEmpireCancelledAttackRestriction;

    private bool autoPopupNotificationEmpireEliminated;

    private bool autoPopupNotificationEmpireIntroduction = true;

    private bool autoPopupNotificationEnemyAutomatedFleetsDestroyed = true;

    private bool autoPopupNotificationFleetFinishedAutoExplore = true;

    private bool autoPopupNotificationFleetFinishedSleep = true;

    private bool autoPopupNotificationForceTruceAnswered = true;

    private bool autoPopupNotificationForceTruceProposed = true;

    private bool autoPopupNotificationForcedLawActivated = true;

    /// <summary>
    /// Starts false; it is the only flag without an initializer between EmpireIntroduction and
    /// HeroInjured.
    /// </summary>
    private bool autoPopupNotificationGalaxyDiscoveryMilestoneReached;

    private bool autoPopupNotificationGovernmentStarted = true;

    private bool autoPopupNotificationGroundBattleSetup = true;

    private bool autoPopupNotificationGroundBattleReport = true;

    private bool autoPopupNotificationGroundBattleOutcomeSelection = true;

    private bool autoPopupNotificationGroundBattleOutcomeApplied = true;

    private bool autoPopupNotificationGroundBattleAborted = true;

    /// <summary>
    /// The first four hero flags, for injured, level-up, recovered and recruited, start false,
    /// while HeroRecruitment and HeroLeftUnassigned start true.
    /// </summary>
    private bool autoPopupNotificationHeroInjured;

    private bool autoPopupNotificationHeroLevelup;

    private bool autoPopupNotificationHeroRecovered;

    private bool autoPopupNotificationHeroRecruited;

    private bool autoPopupNotificationHeroRecruitment = true;

    private bool autoPopupNotificationHeroLeftUnassigned = true;

    /// <summary>
    /// MinigameObjectiveSecured and LawCancelled both start false; the three flags after them start
    /// true.
    /// </summary>
    private bool autoPopupNotificationMinigameObjectiveSecured;

    private bool autoPopupNotificationLawCancelled;

    private bool autoPopupNotificationLostRootsConnectivity = true;

    private bool autoPopupNotificationNewForeignOutpostOnRootedNode = true;

    private bool autoPopupNotificationLowEmpireManpower = true;

    /// <summary>
    /// Starts false; MajorEmpireMet, which follows it, starts true.
    /// </summary>
    private bool autoPopupNotificationLuxuryDiscovered;

    private bool autoPopupNotificationMajorEmpireMet = true;

    private bool autoPopupNotificationMarketplaceEventStarted;

    /// <summary>
    /// Of the minor-empire flags, only MinorEmpireMet starts true; Dead, Razed, Integrated,
    /// SuzerainChanged and UnderInfluence start false, and so do both mothership flags after them.
    /// </summary>
    private bool autoPopupNotificationMinorEmpireDead;

    private bool autoPopupNotificationMinorEmpireMet = true;

    private bool autoPopupNotificationMinorEmpireRazed;

    private bool autoPopupNotificationMinorEmpireIntegrated;

    private bool autoPopupNotificationMinorEmpireSuzerainChanged;

    private bool autoPopupNotificationMinorEmpireUnderInfluence;

    private bool autoPopupNotificationMothershipLost;

    private bool autoPopupNotificationMothershipReclaimed;

    /// <summary>
    /// NarrativeEventBegun starts true but NarrativeEventCompleted starts false, so by default the
    /// start notification opens on its own and the completion one does not.
    /// </summary>
    private bool autoPopupNotificationNarrativeEventBegun = true;

    private bool autoPopupNotificationNewDownloadableContent = true;

    private bool autoPopupNotificationNarrativeEventCompleted;

    /// <summary>
    /// OutpostConcurrence and PlayDeckFreeCost start false; OutpostToColony and PlayDeckNewSlot,
    /// placed between and after them, start true.
    /// </summary>
    private bool autoPopupNotificationOutpostConcurrence;

    private bool autoPopupNotificationOutpostToColony = true;

    private bool autoPopupNotificationPlayDeckFreeCost;

    private bool autoPopupNotificationPlayDeckNewSlot = true;

    private bool autoPopupNotificationPopulationAlmostLost = true;

    private bool autoPopupNotificationPopulationBoostEnded = true;

    private bool autoPopupNotificationPopulationCollectionThresholdReached = true;

    /// <summary>
    /// PopulationGained and PopulationLost both start false, unlike the three population flags
    /// before them, which start true.
    /// </summary>
    private bool autoPopupNotificationPopulationGained;

    private bool autoPopupNotificationPopulationLost;

    private bool autoPopupNotificationQuestBegun = true;

    private bool autoPopupNotificationQuestCompleted = true;

    private bool autoPopupNotificationDeedCompleted = true;

    private bool autoPopupNotificationRebellionImminent = true;

    private bool autoPopupNotificationRebellionRogueFleetCreated = true;

    /// <summary>
    /// Starts false, while the quest, deed and rebellion flags before it start true.
    /// </summary>
    private bool autoPopupNotificationRootsColonized;

    private bool autoPopupNotificationSystemGainedFromInfluence = true;

    private bool autoPopupNotificationSystemLostToInfluence = true;

    /// <summary>
    /// SystemUnderInfluence starts false, although SystemGainedFromInfluence and
    /// SystemLostToInfluence just above start true.
    /// </summary>
    private bool autoPopupNotificationSystemUnderInfluence;

    private bool autoPopupNotificationTradingHeadquarterUnlocked = true;

    private bool autoPopupNotificationTimeBubbleCreated = true;

    private bool autoPopupNotificationTimeBubbleExpired = true;

    private bool autoPopupNotificationTimeBubbleUnused = true;

    private bool autoPopupNotificationTechnologyNeeded = true;

    private bool autoPopupNotificationTechnologyUnlocked = true;

    private bool autoPopupNotificationTechnologyStageUnlocked = true;

    /// <summary>
    /// All three special-node flags start false.
    /// </summary>
    private bool autoPopupNotificationSpecialNodeDiscovered;

    private bool autoPopupNotificationSpecialNodeOwned;

    private bool autoPopupNotificationSpecialNodeLost;

    private bool autoPopupNotificationUniquePlanetDiscovered = true;

    private bool autoPopupNotificationVictoryImminent = true;

    private bool autoPopupNotificationAllianceVictoryImminent = true;

    private bool autoPopupNotificationMetaplotBegun = true;

    private bool autoPopupNotificationMetaplotFinished = true;

    /// <summary>
    /// Starts false; it is the only flag without an initializer after SpecialNodeLost.
    /// </summary>
    private bool autoPopupNotificationFleetActionReady;

    private bool autoPopupNotificationFactionPactCancelled = true;

    private bool autoPopupNotificationPirateEmpireEliminated = true;

    private bool autoPopupNotificationShipLockedFromCombat = true;

    private bool autoPopupNotificationShipLockedReactivated = true;

    private bool autoPopupNotificationNewUnlockedContent = true;

    private bool autoPopupNotificationTradingBlockade = true;

    private bool autoPopupNotificationInformationMessage = true;

    /// <summary>
    /// Static readonly, so every instance builds the same keys. The trailing slash keeps prefix and
    /// name apart: prefix plus AutoPopupNotificationBattleReport gives
    /// UserOptions/Notifications/AutoPopupNotificationBattleReport. Both SaveToRegistry and
    /// BindServices build keys this way, which is what lets a saved value be found again. It is
    /// cast to string wherever it is concatenated, because it is a StaticString.
    /// </summary>
    private static readonly StaticString RegistryPathPrefix = "UserOptions/Notifications/";

    /// <summary>
    /// GetAutoPopupStatus and SetAutoPopupStatus find public bool properties named AutoPopup... by
    /// reflection. Renaming one therefore changes the string callers must pass, and it also changes
    /// the registry key its value is stored under.
    /// </summary>
    public bool AutoPopupNotificationEmpireFreeSuperColonization
    {
        get
        {
            // Returns the cached field without reading the registry, so a value changed in the
            // registry by other code is not seen here until BindServices loads it again.
            return this.autoPopupNotificationEmpireFreeSuperColonization;
        }
        set
        {
            // The field is assigned before the save, so if SaveToRegistry throws, the property
            // already reports the new value while the registry may still hold the old one.
            this.autoPopupNotificationEmpireFreeSuperColonization = value;
            // This literal must equal the property name. BindServices reads the value back with
            // option.PropertyName appended to the same prefix, so a different spelling here would
            // store the value under a key that loading never reads.
            this.SaveToRegistry("AutoPopupNotificationEmpireFreeSuperColonization", this.autoPopupNotificationEmpireFreeSuperColonization);
        }
    }

    /// <summary>
    /// SetAutoPopupStatus("NotificationSystemMarkedByPirates", false) builds
    /// AutoPopupNotificationSystemMarkedByPirates, finds this property and runs its setter, so that
    /// change is persisted as well.
    /// </summary>
    public bool AutoPopupNotificationSystemMarkedByPirates
    {
        get
        {
            return this.autoPopupNotificationSystemMarkedByPirates;
        }
        set
        {
            this.autoPopupNotificationSystemMarkedByPirates = value;
            // The setter does not compare the new value with the old one, so assigning the same
            // value again still performs a registry write.
            this.SaveToRegistry("AutoPopupNotificationSystemMarkedByPirates", this.autoPopupNotificationSystemMarkedByPirates);
        }
    }

    public bool AutoPopupNotificationPirateMissionReport
    {
        get
        {
            return this.autoPopupNotificationPirateMissionReport;
        }
        set
        {
            this.autoPopupNotificationPirateMissionReport = value;
            this.SaveToRegistry("AutoPopupNotificationPirateMissionReport", this.autoPopupNotificationPirateMissionReport);
        }
    }

    /// <summary>
    /// Reads false until a value is set or loaded, since its field has no initializer.
    /// </summary>
    public bool AutoPopupNotificationPiratePeaceExpired
    {
        get
        {
            return this.autoPopupNotificationPiratePeaceExpired;
        }
        set
        {
            this.autoPopupNotificationPiratePeaceExpired = value;
            this.SaveToRegistry("AutoPopupNotificationPiratePeaceExpired", this.autoPopupNotificationPiratePeaceExpired);
        }
    }

    /// <summary>
    /// Asks CheckDownloadableContentConstraint about the content named by
    /// DownloadableContent9.ReadOnlyName. The three Check methods after it make the identical call,
    /// so the four options from EmpireFreeSuperColonization to PiratePeaceExpired get the same
    /// result for the same accessibility state.
    /// </summary>
    private OptionTypeConstrainedResult CheckAutoPopupNotificationEmpireFreeSuperColonization()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationSystemMarkedByPirates()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationPirateMissionReport()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationPiratePeaceExpired()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent9.ReadOnlyName);
    }

    /// <summary>
    /// Default true; the getter only returns the field, so reading it never touches the registry or
    /// the downloadable content check.
    /// </summary>
    public bool AutoPopupNotificationObliteratorVictimReport
    {
        get
        {
            return this.autoPopupNotificationObliteratorVictimReport;
        }
        set
        {
            this.autoPopupNotificationObliteratorVictimReport = value;
            this.SaveToRegistry("AutoPopupNotificationObliteratorVictimReport", this.autoPopupNotificationObliteratorVictimReport);
        }
    }

    public bool AutoPopupNotificationObliteratorAttackReport
    {
        get
        {
            return this.autoPopupNotificationObliteratorAttackReport;
        }
        set
        {
            this.autoPopupNotificationObliteratorAttackReport = value;
            this.SaveToRegistry("AutoPopupNotificationObliteratorAttackReport", this.autoPopupNotificationObliteratorAttackReport);
        }
    }

    public bool AutoPopupNotificationIonWaveReport
    {
        get
        {
            return this.autoPopupNotificationIonWaveReport;
        }
        set
        {
            this.autoPopupNotificationIonWaveReport = value;
            this.SaveToRegistry("AutoPopupNotificationIonWaveReport", this.autoPopupNotificationIonWaveReport);
        }
    }

    /// <summary>
    /// Reads false until the setter is called or BindServices loads a stored true.
    /// </summary>
    public bool AutoPopupNotificationJuggernautLocalActionEnded
    {
        get
        {
            return this.autoPopupNotificationJuggernautLocalActionEnded;
        }
        set
        {
            this.autoPopupNotificationJuggernautLocalActionEnded = value;
            this.SaveToRegistry("AutoPopupNotificationJuggernautLocalActionEnded", this.autoPopupNotificationJuggernautLocalActionEnded);
        }
    }

    /// <summary>
    /// Like every setter here, it passes the field rather than value to SaveToRegistry; both hold
    /// the same bool at that moment because the field was just assigned.
    /// </summary>
    public bool AutoPopupNotificationRemainsSpawned
    {
        get
        {
            return this.autoPopupNotificationRemainsSpawned;
        }
        set
        {
            this.autoPopupNotificationRemainsSpawned = value;
            this.SaveToRegistry("AutoPopupNotificationRemainsSpawned", this.autoPopupNotificationRemainsSpawned);
        }
    }

    /// <summary>
    /// Makes the same call as the three Check methods after it, against
    /// DownloadableContent16.ReadOnlyName, so all four get the same result for the same
    /// accessibility state.
    /// </summary>
    private OptionTypeConstrainedResult CheckAutoPopupNotificationObliteratorVictimReport()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationObliteratorAttackReport()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationIonWaveReport()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationJuggernautLocalActionEnded()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent16.ReadOnlyName);
    }

    /// <summary>
    /// GetAutoPopupStatus("NotificationHackingOperationOutcomeSelection") returns this property's
    /// value. Passing only "HackingOperationOutcomeSelection" builds
    /// AutoPopupHackingOperationOutcomeSelection, which matches nothing, so the call returns true.
    /// </summary>
    public bool AutoPopupNotificationHackingOperationOutcomeSelection
    {
        get
        {
            return this.autoPopupNotificationHackingOperationOutcomeSelection;
        }
        set
        {
            this.autoPopupNotificationHackingOperationOutcomeSelection = value;
            this.SaveToRegistry("AutoPopupNotificationHackingOperationOutcomeSelection", this.autoPopupNotificationHackingOperationOutcomeSelection);
        }
    }

    public bool AutoPopupNotificationHackingOperationOutcomeApplied
    {
        get
        {
            return this.autoPopupNotificationHackingOperationOutcomeApplied;
        }
        set
        {
            this.autoPopupNotificationHackingOperationOutcomeApplied = value;
            this.SaveToRegistry("AutoPopupNotificationHackingOperationOutcomeApplied", this.autoPopupNotificationHackingOperationOutcomeApplied);
        }
    }

    public bool AutoPopupNotificationResourcesStolenFromPirates
    {
        get
        {
            return this.autoPopupNotificationResourcesStolenFromPirates;
        }
        set
        {
            this.autoPopupNotificationResourcesStolenFromPirates = value;
            this.SaveToRegistry("AutoPopupNotificationResourcesStolenFromPirates", this.autoPopupNotificationResourcesStolenFromPirates);
        }
    }

    public bool AutoPopupNotificationHiddenHomeSystemDetected
    {
        get
        {
            return this.autoPopupNotificationHiddenHomeSystemDetected;
        }
        set
        {
            this.autoPopupNotificationHiddenHomeSystemDetected = value;
            this.SaveToRegistry("AutoPopupNotificationHiddenHomeSystemDetected", this.autoPopupNotificationHiddenHomeSystemDetected);
        }
    }

    public bool AutoPopupNotificationHackingBeaconCreationFailed
    {
        get
        {
            return this.autoPopupNotificationHackingBeaconCreationFailed;
        }
        set
        {
            this.autoPopupNotificationHackingBeaconCreationFailed = value;
            this.SaveToRegistry("AutoPopupNotificationHackingBeaconCreationFailed", this.autoPopupNotificationHackingBeaconCreationFailed);
        }
    }

    public bool AutoPopupNotificationDisplacementReport
    {
        get
        {
            return this.autoPopupNotificationDisplacementReport;
        }
        set
        {
            this.autoPopupNotificationDisplacementReport = value;
            this.SaveToRegistry("AutoPopupNotificationDisplacementReport", this.autoPopupNotificationDisplacementReport);
        }
    }

    public bool AutoPopupNotificationGhostSystemLost
    {
        get
        {
            return this.autoPopupNotificationGhostSystemLost;
        }
        set
        {
            this.autoPopupNotificationGhostSystemLost = value;
            this.SaveToRegistry("AutoPopupNotificationGhostSystemLost", this.autoPopupNotificationGhostSystemLost);
        }
    }

    public bool AutoPopupNotificationGhostPlanetLost
    {
        get
        {
            return this.autoPopupNotificationGhostPlanetLost;
        }
        set
        {
            this.autoPopupNotificationGhostPlanetLost = value;
            this.SaveToRegistry("AutoPopupNotificationGhostPlanetLost", this.autoPopupNotificationGhostPlanetLost);
        }
    }

    public bool AutoPopupNotificationGhostSystemDiscoveredOnOwnedSystem
    {
        get
        {
            return this.autoPopupNotificationGhostSystemDiscoveredOnOwnedSystem;
        }
        set
        {
            this.autoPopupNotificationGhostSystemDiscoveredOnOwnedSystem = value;
            this.SaveToRegistry("AutoPopupNotificationGhostSystemDiscoveredOnOwnedSystem", this.autoPopupNotificationGhostSystemDiscoveredOnOwnedSystem);
        }
    }

    public bool AutoPopupNotificationHackingOperationLeftUnassigned
    {
        get
        {
            return this.autoPopupNotificationHackingOperationLeftUnassigned;
        }
        set
        {
            this.autoPopupNotificationHackingOperationLeftUnassigned = value;
            this.SaveToRegistry("AutoPopupNotificationHackingOperationLeftUnassigned", this.autoPopupNotificationHackingOperationLeftUnassigned);
        }
    }

    public bool AutoPopupNotificationImportantHackingStatusChanged
    {
        get
        {
            return this.autoPopupNotificationImportantHackingStatusChanged;
        }
        set
        {
            this.autoPopupNotificationImportantHackingStatusChanged = value;
            this.SaveToRegistry("AutoPopupNotificationImportantHackingStatusChanged", this.autoPopupNotificationImportantHackingStatusChanged);
        }
    }

    /// <summary>
    /// Each Check method from here through the one for ImportantHackingStatusChanged asks about
    /// DownloadableContent18.ReadOnlyName. Each therefore returns what that content's state gives:
    /// Success, FailureDownloadableContentNotAccessible or Failure.
    /// </summary>
    private OptionTypeConstrainedResult CheckAutoPopupNotificationHackingOperationOutcomeSelection()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationHackingOperationOutcomeApplied()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationHackingOperationCanceledByTrace()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationResourcesStolenFromPirates()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationHiddenHomeSystemDetected()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationHackingBeaconCreationFailed()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationDisplacementReport()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationGhostSystemLost()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationGhostPlanetLost()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationGhostSystemDiscoveredOnOwnedSystem()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationHackingOperationLeftUnassigned()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    private OptionTypeConstrainedResult CheckAutoPopupNotificationImportantHackingStatusChanged()
    {
        return this.CheckDownloadableContentConstraint(DownloadableContent18.ReadOnlyName);
    }

    /// <summary>
    /// Starts true. SetAutoPopupStatus("NotificationAcademyColonized", false) runs this setter and
    /// stores false at UserOptions/Notifications/AutoPopupNotificationAcademyColonized.
    /// </summary>
    public bool AutoPopupNotificationAcademyColonized
    {
        get
        {
            return this.autoPopupNotificationAcademyColonized;
        }
        set
        {
            this.autoPopupNotificationAcademyColonized = value;
            this.SaveToRegistry("AutoPopupNotificationAcademyColonized", this.autoPopupNotificationAcademyColonized);
        }
    }

    public bool AutoPopupNotificationAcademyDiscovered
    {
        get
        {
            return this.autoPopupNotificationAcademyDiscovered;
        }
        set
        {
            this.autoPopupNotificationAcademyDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationAcademyDiscovered", this.autoPopupNotificationAcademyDiscovered);
        }
    }

    public bool AutoPopupNotificationAcademyLevelup
    {
        get
        {
            return this.autoPopupNotificationAcademyLevelup;
        }
        set
        {
            this.autoPopupNotificationAcademyLevelup = value;
            this.SaveToRegistry("AutoPopupNotificationAcademyLevelup", this.autoPopupNotificationAcademyLevelup);
        }
    }

    public bool AutoPopupNotificationAllianceUpdate
    {
        get
        {
            return this.autoPopupNotificationAllianceUpdate;
        }
        set
        {
            this.autoPopupNotificationAllianceUpdate = value;
            this.SaveToRegistry("AutoPopupNotificationAllianceUpdate", this.autoPopupNotificationAllianceUpdate);
        }
    }

    public bool AutoPopupNotificationAnarchyStarted
    {
        get
        {
            return this.autoPopupNotificationAnarchyStarted;
        }
        set
        {
            this.autoPopupNotificationAnarchyStarted = value;
            this.SaveToRegistry("AutoPopupNotificationAnarchyStarted", this.autoPopupNotificationAnarchyStarted);
        }
    }

    public bool AutoPopupNotificationAutomatedFleetLost
    {
        get
        {
            return this.autoPopupNotificationAutomatedFleetLost;
        }
        set
        {
            this.autoPopupNotificationAutomatedFleetLost = value;
            this.SaveToRegistry("AutoPopupNotificationAutomatedFleetLost", this.autoPopupNotificationAutomatedFleetLost);
        }
    }

    /// <summary>
    /// Changes made through this property are written at once, because the setter calls
    /// SaveToRegistry on every assignment; there is no separate save step.
    /// </summary>
    public bool AutoPopupNotificationBailiffImminent
    {
        get
        {
            return this.autoPopupNotificationBailiffImminent;
        }
        set
        {
            this.autoPopupNotificationBailiffImminent = value;
            this.SaveToRegistry("AutoPopupNotificationBailiffImminent", this.autoPopupNotificationBailiffImminent);
        }
    }

    public bool AutoPopupNotificationBailiffReport
    {
        get
        {
            return this.autoPopupNotificationBailiffReport;
        }
        set
        {
            this.autoPopupNotificationBailiffReport = value;
            this.SaveToRegistry("AutoPopupNotificationBailiffReport", this.autoPopupNotificationBailiffReport);
        }
    }

    /// <summary>
    /// GetAutoPopupStatus("NotificationBattleSetup") receives this bool boxed from
    /// PropertyInfo.GetValue and unboxes it, so the property must stay of type bool for that cast
    /// to succeed.
    /// </summary>
    public bool AutoPopupNotificationBattleSetup
    {
        get
        {
            return this.autoPopupNotificationBattleSetup;
        }
        set
        {
            this.autoPopupNotificationBattleSetup = value;
            this.SaveToRegistry("AutoPopupNotificationBattleSetup", this.autoPopupNotificationBattleSetup);
        }
    }

    public bool AutoPopupNotificationBattleReport
    {
        get
        {
            return this.autoPopupNotificationBattleReport;
        }
        set
        {
            this.autoPopupNotificationBattleReport = value;
            this.SaveToRegistry("AutoPopupNotificationBattleReport", this.autoPopupNotificationBattleReport);
        }
    }

    /// <summary>
    /// Reads false by default, so GetAutoPopupStatus("NotificationColonizationFailed") returns
    /// false here, whereas a misspelled name returns true.
    /// </summary>
    public bool AutoPopupNotificationColonizationFailed
    {
        get
        {
            return this.autoPopupNotificationColonizationFailed;
        }
        set
        {
            this.autoPopupNotificationColonizationFailed = value;
            this.SaveToRegistry("AutoPopupNotificationColonizationFailed", this.autoPopupNotificationColonizationFailed);
        }
    }

    public bool AutoPopupNotificationConstellationOwnerChanged
    {
        get
        {
            return this.autoPopupNotificationConstellationOwnerChanged;
        }
        set
        {
            this.autoPopupNotificationConstellationOwnerChanged = value;
            this.SaveToRegistry("AutoPopupNotificationConstellationOwnerChanged", this.autoPopupNotificationConstellationOwnerChanged);
        }
    }

    public bool AutoPopupNotificationConstructionsCompleted
    {
        get
        {
            return this.autoPopupNotificationConstructionsCompleted;
        }
        set
        {
            this.autoPopupNotificationConstructionsCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationConstructionsCompleted", this.autoPopupNotificationConstructionsCompleted);
        }
    }

    /// <summary>
    /// Default true; the key string in its setter is the only link to the stored value, so the
    /// literal and the property name must change together.
    /// </summary>
    public bool AutoPopupNotificationConstructionQueueEmpty
    {
        get
        {
            return this.autoPopupNotificationConstructionQueueEmpty;
        }
        set
        {
            this.autoPopupNotificationConstructionQueueEmpty = value;
            this.SaveToRegistry("AutoPopupNotificationConstructionQueueEmpty", this.autoPopupNotificationConstructionQueueEmpty);
        }
    }

    public bool AutoPopupNotificationContextualDiplomaticExchangeCancelled
    {
        get
        {
            return this.autoPopupNotificationContextualDiplomaticExchangeCancelled;
        }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeCancelled", this.autoPopupNotificationContextualDiplomaticExchangeCancelled);
        }
    }

    public bool AutoPopupNotificationContextualDiplomaticExchangeStarted
    {
        get
        {
            return this.autoPopupNotificationContextualDiplomaticExchangeStarted;
        }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeStarted = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeStarted", this.autoPopupNotificationContextualDiplomaticExchangeStarted);
        }
    }

    public bool AutoPopupNotificationContextualDiplomaticExchangeUpdated
    {
        get
        {
            return this.autoPopupNotificationContextualDiplomaticExchangeUpdated;
        }
        set
        {
            this.autoPopupNotificationContextualDiplomaticExchangeUpdated = value;
            this.SaveToRegistry("AutoPopupNotificationContextualDiplomaticExchangeUpdated", this.autoPopupNotificationContextualDiplomaticExchangeUpdated);
        }
    }

    /// <summary>
    /// Reads and writes are not synchronized; the setter updates the field and then the registry as
    /// two separate steps.
    /// </summary>
    public bool AutoPopupNotificationCuriosityDiscovered
    {
        get
        {
            return this.autoPopupNotificationCuriosityDiscovered;
        }
        set
        {
            this.autoPopupNotificationCuriosityDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityDiscovered", this.autoPopupNotificationCuriosityDiscovered);
        }
    }

    public bool AutoPopupNotificationCuriosityFailed
    {
        get
        {
            return this.autoPopupNotificationCuriosityFailed;
        }
        set
        {
            this.autoPopupNotificationCuriosityFailed = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityFailed", this.autoPopupNotificationCuriosityFailed);
        }
    }

    public bool AutoPopupNotificationCuriosityGuardian
    {
        get
        {
            return this.autoPopupNotificationCuriosityGuardian;
        }
        set
        {
            this.autoPopupNotificationCuriosityGuardian = value;
            this.SaveToRegistry("AutoPopupNotificationCuriosityGuardian", this.autoPopupNotificationCuriosityGuardian);
        }
    }

    /// <summary>
    /// The setter accepts either bool; there is no validation, and false keeps this notification
    /// from opening on its own.
    /// </summary>
    public bool AutoPopupNotificationDiplomaticContractStateChange
    {
        get
        {
            return this.autoPopupNotificationDiplomaticContractStateChange;
        }
        set
        {
            this.autoPopupNotificationDiplomaticContractStateChange = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticContractStateChange", this.autoPopupNotificationDiplomaticContractStateChange);
        }
    }

    public bool AutoPopupNotificationDiplomaticMoodMessage
    {
        get
        {
            return this.autoPopupNotificationDiplomaticMoodMessage;
        }
        set
        {
            this.autoPopupNotificationDiplomaticMoodMessage = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticMoodMessage", this.autoPopupNotificationDiplomaticMoodMessage);
        }
    }

    public bool AutoPopupNotificationDiplomaticRelationChange
    {
        get
        {
            return this.autoPopupNotificationDiplomaticRelationChange;
        }
        set
        {
            this.autoPopupNotificationDiplomaticRelationChange = value;
            this.SaveToRegistry("AutoPopupNotificationDiplomaticRelationChange", this.autoPopupNotificationDiplomaticRelationChange);
        }
    }

    /// <summary>
    /// Lookup by reflection is case-sensitive, so "NotificationEnemyAutomatedFleetsDestroyed"
    /// matches this property, but "notificationEnemyAutomatedFleetsDestroyed" matches nothing and
    /// yields the default true.
    /// </summary>
    public bool AutoPopupNotificationEnemyAutomatedFleetsDestroyed
    {
        get
        {
            return this.autoPopupNotificationEnemyAutomatedFleetsDestroyed;
        }
        set
        {
            this.autoPopupNotificationEnemyAutomatedFleetsDestroyed = value;
            this.SaveToRegistry("AutoPopupNotificationEnemyAutomatedFleetsDestroyed", this.autoPopupNotificationEnemyAutomatedFleetsDestroyed);
        }
    }

    public bool AutoPopupNotificationFleetFinishedAutoExplore
    {
        get
        {
            return this.autoPopupNotificationFleetFinishedAutoExplore;
        }
        set
        {
            this.autoPopupNotificationFleetFinishedAutoExplore = value;
            this.SaveToRegistry("AutoPopupNotificationFleetFinishedAutoExplore", this.autoPopupNotificationFleetFinishedAutoExplore);
        }
    }

    public bool AutoPopupNotificationFleetFinishedSleep
    {
        get
        {
            return this.autoPopupNotificationFleetFinishedSleep;
        }
        set
        {
            this.autoPopupNotificationFleetFinishedSleep = value;
            this.SaveToRegistry("AutoPopupNotificationFleetFinishedSleep", this.autoPopupNotificationFleetFinishedSleep);
        }
    }

    /// <summary>
    /// Starts true, as do ForceTruceProposed and ForcedLawActivated after it.
    /// </summary>
    public bool AutoPopupNotificationForceTruceAnswered
    {
        get
        {
            return this.autoPopupNotificationForceTruceAnswered;
        }
        set
        {
            this.autoPopupNotificationForceTruceAnswered = value;
            this.SaveToRegistry("AutoPopupNotificationForceTruceAnswered", this.autoPopupNotificationForceTruceAnswered);
        }
    }

    public bool AutoPopupNotificationForceTruceProposed
    {
        get
        {
            return this.autoPopupNotificationForceTruceProposed;
        }
        set
        {
            this.autoPopupNotificationForceTruceProposed = value;
            this.SaveToRegistry("AutoPopupNotificationForceTruceProposed", this.autoPopupNotificationForceTruceProposed);
        }
    }

    public bool AutoPopupNotificationForcedLawActivated
    {
        get
        {
            return this.autoPopupNotificationForcedLawActivated;
        }
        set
        {
            this.autoPopupNotificationForcedLawActivated = value;
            this.SaveToRegistry("AutoPopupNotificationForcedLawActivated", this.autoPopupNotificationForcedLawActivated);
        }
    }

    /// <summary>
    /// Reads false by default, as do EmpireCancelledAttackRestriction and EmpireEliminated after
    /// it.
    /// </summary>
    public bool AutoPopupNotificationElectionSurvey
    {
        get
        {
            return this.autoPopupNotificationElectionSurvey;
        }
        set
        {
            this.autoPopupNotificationElectionSurvey = value;
            this.SaveToRegistry("AutoPopupNotificationElectionSurvey", this.autoPopupNotificationElectionSurvey);
        }
    }

    public bool AutoPopupNotificationEmpireCancelledAttackRestriction
    {
        get
        {
            return this.autoPopupNotificationEmpireCancelledAttackRestriction;
        }
        set
        {
            this.autoPopupNotificationEmpireCancelledAttackRestriction = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireCancelledAttackRestriction", this.autoPopupNotificationEmpireCancelledAttackRestriction);
        }
    }

    public bool AutoPopupNotificationEmpireEliminated
    {
        get
        {
            return this.autoPopupNotificationEmpireEliminated;
        }
        set
        {
            this.autoPopupNotificationEmpireEliminated = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireEliminated", this.autoPopupNotificationEmpireEliminated);
        }
    }

    /// <summary>
    /// Setting this directly or through SetAutoPopupStatus has the same effect, because the
    /// reflection path calls this same setter.
    /// </summary>
    public bool AutoPopupNotificationEmpireIntroduction
    {
        get
        {
            return this.autoPopupNotificationEmpireIntroduction;
        }
        set
        {
            this.autoPopupNotificationEmpireIntroduction = value;
            this.SaveToRegistry("AutoPopupNotificationEmpireIntroduction", this.autoPopupNotificationEmpireIntroduction);
        }
    }

    public bool AutoPopupNotificationGalaxyDiscoveryMilestoneReached
    {
        get
        {
            return this.autoPopupNotificationGalaxyDiscoveryMilestoneReached;
        }
        set
        {
            this.autoPopupNotificationGalaxyDiscoveryMilestoneReached = value;
            this.SaveToRegistry("AutoPopupNotificationGalaxyDiscoveryMilestoneReached", this.autoPopupNotificationGalaxyDiscoveryMilestoneReached);
        }
    }

    public bool AutoPopupNotificationGovernmentStarted
    {
        get
        {
            return this.autoPopupNotificationGovernmentStarted;
        }
        set
        {
            this.autoPopupNotificationGovernmentStarted = value;
            this.SaveToRegistry("AutoPopupNotificationGovernmentStarted", this.autoPopupNotificationGovernmentStarted);
        }
    }

    /// <summary>
    /// The flags for ground battle setup, report, outcome selection, outcome applied and abort all
    /// start true.
    /// </summary>
    public bool AutoPopupNotificationGroundBattleSetup
    {
        get
        {
            return this.autoPopupNotificationGroundBattleSetup;
        }
        set
        {
            this.autoPopupNotificationGroundBattleSetup = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleSetup", this.autoPopupNotificationGroundBattleSetup);
        }
    }

    public bool AutoPopupNotificationGroundBattleReport
    {
        get
        {
            return this.autoPopupNotificationGroundBattleReport;
        }
        set
        {
            this.autoPopupNotificationGroundBattleReport = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleReport", this.autoPopupNotificationGroundBattleReport);
        }
    }

    public bool AutoPopupNotificationGroundBattleOutcomeSelection
    {
        get
        {
            return this.autoPopupNotificationGroundBattleOutcomeSelection;
        }
        set
        {
            this.autoPopupNotificationGroundBattleOutcomeSelection = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleOutcomeSelection", this.autoPopupNotificationGroundBattleOutcomeSelection);
        }
    }

    public bool AutoPopupNotificationGroundBattleOutcomeApplied
    {
        get
        {
            return this.autoPopupNotificationGroundBattleOutcomeApplied;
        }
        set
        {
            this.autoPopupNotificationGroundBattleOutcomeApplied = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleOutcomeApplied", this.autoPopupNotificationGroundBattleOutcomeApplied);
        }
    }

    public bool AutoPopupNotificationGroundBattleAborted
    {
        get
        {
            return this.autoPopupNotificationGroundBattleAborted;
        }
        set
        {
            this.autoPopupNotificationGroundBattleAborted = value;
            this.SaveToRegistry("AutoPopupNotificationGroundBattleAborted", this.autoPopupNotificationGroundBattleAborted);
        }
    }

    /// <summary>
    /// Reads false until set or loaded; among the hero flags that follow, HeroRecruitment and
    /// HeroLeftUnassigned default to true.
    /// </summary>
    public bool AutoPopupNotificationHeroInjured
    {
        get
        {
            return this.autoPopupNotificationHeroInjured;
        }
        set
        {
            this.autoPopupNotificationHeroInjured = value;
            this.SaveToRegistry("AutoPopupNotificationHeroInjured", this.autoPopupNotificationHeroInjured);
        }
    }

    public bool AutoPopupNotificationHeroLevelup
    {
        get
        {
            return this.autoPopupNotificationHeroLevelup;
        }
        set
        {
            this.autoPopupNotificationHeroLevelup = value;
            this.SaveToRegistry("AutoPopupNotificationHeroLevelup", this.autoPopupNotificationHeroLevelup);
        }
    }

    public bool AutoPopupNotificationHeroRecovered
    {
        get
        {
            return this.autoPopupNotificationHeroRecovered;
        }
        set
        {
            this.autoPopupNotificationHeroRecovered = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecovered", this.autoPopupNotificationHeroRecovered);
        }
    }

    public bool AutoPopupNotificationHeroRecruited
    {
        get
        {
            return this.autoPopupNotificationHeroRecruited;
        }
        set
        {
            this.autoPopupNotificationHeroRecruited = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecruited", this.autoPopupNotificationHeroRecruited);
        }
    }

    /// <summary>
    /// Keep the similar name HeroRecruited apart from this one:
    /// SetAutoPopupStatus("NotificationHeroRecruited", ...) reaches that other property, whose
    /// default is false, not this one.
    /// </summary>
    public bool AutoPopupNotificationHeroRecruitment
    {
        get
        {
            return this.autoPopupNotificationHeroRecruitment;
        }
        set
        {
            this.autoPopupNotificationHeroRecruitment = value;
            this.SaveToRegistry("AutoPopupNotificationHeroRecruitment", this.autoPopupNotificationHeroRecruitment);
        }
    }

    public bool AutoPopupNotificationHeroLeftUnassigned
    {
        get
        {
            return this.autoPopupNotificationHeroLeftUnassigned;
        }
        set
        {
            this.autoPopupNotificationHeroLeftUnassigned = value;
            this.SaveToRegistry("AutoPopupNotificationHeroLeftUnassigned", this.autoPopupNotificationHeroLeftUnassigned);
        }
    }

    /// <summary>
    /// Starts false. Unlike the getter, the setter has a side effect, a registry write, so code
    /// that toggles this flag in a loop writes once per assignment.
    /// </summary>
    public bool AutoPopupNotificationLawCancelled
    {
        get
        {
            return this.autoPopupNotificationLawCancelled;
        }
        set
        {
            this.autoPopupNotificationLawCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationLawCancelled", this.autoPopupNotificationLawCancelled);
        }
    }

    public bool AutoPopupNotificationMinigameObjectiveSecured
    {
        get
        {
            return this.autoPopupNotificationMinigameObjectiveSecured;
        }
        set
        {
            this.autoPopupNotificationMinigameObjectiveSecured = value;
            this.SaveToRegistry("AutoPopupNotificationMinigameObjectiveSecured", this.autoPopupNotificationMinigameObjectiveSecured);
        }
    }

    public bool AutoPopupNotificationLuxuryDiscovered
    {
        get
        {
            return this.autoPopupNotificationLuxuryDiscovered;
        }
        set
        {
            this.autoPopupNotificationLuxuryDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationLuxuryDiscovered", this.autoPopupNotificationLuxuryDiscovered);
        }
    }

    /// <summary>
    /// Its setter writes to the key
    /// UserOptions/Notifications/AutoPopupNotificationLostRootsConnectivity.
    /// </summary>
    public bool AutoPopupNotificationLostRootsConnectivity
    {
        get
        {
            return this.autoPopupNotificationLostRootsConnectivity;
        }
        set
        {
            this.autoPopupNotificationLostRootsConnectivity = value;
            this.SaveToRegistry("AutoPopupNotificationLostRootsConnectivity", this.autoPopupNotificationLostRootsConnectivity);
        }
    }

    public bool AutoPopupNotificationNewForeignOutpostOnRootedNode
    {
        get
        {
            return this.autoPopupNotificationNewForeignOutpostOnRootedNode;
        }
        set
        {
            this.autoPopupNotificationNewForeignOutpostOnRootedNode = value;
            this.SaveToRegistry("AutoPopupNotificationNewForeignOutpostOnRootedNode", this.autoPopupNotificationNewForeignOutpostOnRootedNode);
        }
    }

    public bool AutoPopupNotificationLowEmpireManpower
    {
        get
        {
            return this.autoPopupNotificationLowEmpireManpower;
        }
        set
        {
            this.autoPopupNotificationLowEmpireManpower = value;
            this.SaveToRegistry("AutoPopupNotificationLowEmpireManpower", this.autoPopupNotificationLowEmpireManpower);
        }
    }

    /// <summary>
    /// Default true; MinorEmpireMet also starts true, so meeting either kind of empire opens a
    /// notification until the user changes it.
    /// </summary>
    public bool AutoPopupNotificationMajorEmpireMet
    {
        get
        {
            return this.autoPopupNotificationMajorEmpireMet;
        }
        set
        {
            this.autoPopupNotificationMajorEmpireMet = value;
            this.SaveToRegistry("AutoPopupNotificationMajorEmpireMet", this.autoPopupNotificationMajorEmpireMet);
        }
    }

    public bool AutoPopupNotificationMarketplaceEventStarted
    {
        get
        {
            return this.autoPopupNotificationMarketplaceEventStarted;
        }
        set
        {
            this.autoPopupNotificationMarketplaceEventStarted = value;
            this.SaveToRegistry("AutoPopupNotificationMarketplaceEventStarted", this.autoPopupNotificationMarketplaceEventStarted);
        }
    }

    public bool AutoPopupNotificationMinorEmpireMet
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireMet;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireMet = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireMet", this.autoPopupNotificationMinorEmpireMet);
        }
    }

    public bool AutoPopupNotificationMinorEmpireRazed
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireRazed;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireRazed = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireRazed", this.autoPopupNotificationMinorEmpireRazed);
        }
    }

    /// <summary>
    /// Starts false. This property comes after MinorEmpireRazed although its field comes before;
    /// only the names link field, property and key, so their order does not matter.
    /// </summary>
    public bool AutoPopupNotificationMinorEmpireDead
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireDead;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireDead = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireDead", this.autoPopupNotificationMinorEmpireDead);
        }
    }

    public bool AutoPopupNotificationMinorEmpireIntegrated
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireIntegrated;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireIntegrated = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireIntegrated", this.autoPopupNotificationMinorEmpireIntegrated);
        }
    }

    public bool AutoPopupNotificationMinorEmpireSuzerainChanged
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireSuzerainChanged;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireSuzerainChanged = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireSuzerainChanged", this.autoPopupNotificationMinorEmpireSuzerainChanged);
        }
    }

    public bool AutoPopupNotificationMinorEmpireUnderInfluence
    {
        get
        {
            return this.autoPopupNotificationMinorEmpireUnderInfluence;
        }
        set
        {
            this.autoPopupNotificationMinorEmpireUnderInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationMinorEmpireUnderInfluence", this.autoPopupNotificationMinorEmpireUnderInfluence);
        }
    }

    /// <summary>
    /// Both mothership flags read false until they are enabled.
    /// </summary>
    public bool AutoPopupNotificationMothershipLost
    {
        get
        {
            return this.autoPopupNotificationMothershipLost;
        }
        set
        {
            this.autoPopupNotificationMothershipLost = value;
            this.SaveToRegistry("AutoPopupNotificationMothershipLost", this.autoPopupNotificationMothershipLost);
        }
    }

    public bool AutoPopupNotificationMothershipReclaimed
    {
        get
        {
            return this.autoPopupNotificationMothershipReclaimed;
        }
        set
        {
            this.autoPopupNotificationMothershipReclaimed = value;
            this.SaveToRegistry("AutoPopupNotificationMothershipReclaimed", this.autoPopupNotificationMothershipReclaimed);
        }
    }

    public bool AutoPopupNotificationNarrativeEventBegun
    {
        get
        {
            return this.autoPopupNotificationNarrativeEventBegun;
        }
        set
        {
            this.autoPopupNotificationNarrativeEventBegun = value;
            this.SaveToRegistry("AutoPopupNotificationNarrativeEventBegun", this.autoPopupNotificationNarrativeEventBegun);
        }
    }

    /// <summary>
    /// Starts true. The property name is also the registry key suffix, so BindServices finds a
    /// stored value for it only under this exact name.
    /// </summary>
    public bool AutoPopupNotificationNewDownloadableContent
    {
        get
        {
            return this.autoPopupNotificationNewDownloadableContent;
        }
        set
        {
            this.autoPopupNotificationNewDownloadableContent = value;
            this.SaveToRegistry("AutoPopupNotificationNewDownloadableContent", this.autoPopupNotificationNewDownloadableContent);
        }
    }

    public bool AutoPopupNotificationNarrativeEventCompleted
    {
        get
        {
            return this.autoPopupNotificationNarrativeEventCompleted;
        }
        set
        {
            this.autoPopupNotificationNarrativeEventCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationNarrativeEventCompleted", this.autoPopupNotificationNarrativeEventCompleted);
        }
    }

    public bool AutoPopupNotificationOutpostConcurrence
    {
        get
        {
            return this.autoPopupNotificationOutpostConcurrence;
        }
        set
        {
            this.autoPopupNotificationOutpostConcurrence = value;
            this.SaveToRegistry("AutoPopupNotificationOutpostConcurrence", this.autoPopupNotificationOutpostConcurrence);
        }
    }

    public bool AutoPopupNotificationOutpostToColony
    {
        get
        {
            return this.autoPopupNotificationOutpostToColony;
        }
        set
        {
            this.autoPopupNotificationOutpostToColony = value;
            this.SaveToRegistry("AutoPopupNotificationOutpostToColony", this.autoPopupNotificationOutpostToColony);
        }
    }

    /// <summary>
    /// Starts false, while PlayDeckNewSlot right below starts true.
    /// </summary>
    public bool AutoPopupNotificationPlayDeckFreeCost
    {
        get
        {
            return this.autoPopupNotificationPlayDeckFreeCost;
        }
        set
        {
            this.autoPopupNotificationPlayDeckFreeCost = value;
            this.SaveToRegistry("AutoPopupNotificationPlayDeckFreeCost", this.autoPopupNotificationPlayDeckFreeCost);
        }
    }

    public bool AutoPopupNotificationPlayDeckNewSlot
    {
        get
        {
            return this.autoPopupNotificationPlayDeckNewSlot;
        }
        set
        {
            this.autoPopupNotificationPlayDeckNewSlot = value;
            this.SaveToRegistry("AutoPopupNotificationPlayDeckNewSlot", this.autoPopupNotificationPlayDeckNewSlot);
        }
    }

    public bool AutoPopupNotificationPopulationAlmostLost
    {
        get
        {
            return this.autoPopupNotificationPopulationAlmostLost;
        }
        set
        {
            this.autoPopupNotificationPopulationAlmostLost = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationAlmostLost", this.autoPopupNotificationPopulationAlmostLost);
        }
    }

    public bool AutoPopupNotificationPopulationBoostEnded
    {
        get
        {
            return this.autoPopupNotificationPopulationBoostEnded;
        }
        set
        {
            this.autoPopupNotificationPopulationBoostEnded = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationBoostEnded", this.autoPopupNotificationPopulationBoostEnded);
        }
    }

    /// <summary>
    /// To read this flag, GetAutoPopupStatus must be given the full
    /// "NotificationPopulationCollectionThresholdReached"; any shorter form returns the default
    /// true.
    /// </summary>
    public bool AutoPopupNotificationPopulationCollectionThresholdReached
    {
        get
        {
            return this.autoPopupNotificationPopulationCollectionThresholdReached;
        }
        set
        {
            this.autoPopupNotificationPopulationCollectionThresholdReached = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationCollectionThresholdReached", this.autoPopupNotificationPopulationCollectionThresholdReached);
        }
    }

    public bool AutoPopupNotificationPopulationGained
    {
        get
        {
            return this.autoPopupNotificationPopulationGained;
        }
        set
        {
            this.autoPopupNotificationPopulationGained = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationGained", this.autoPopupNotificationPopulationGained);
        }
    }

    public bool AutoPopupNotificationPopulationLost
    {
        get
        {
            return this.autoPopupNotificationPopulationLost;
        }
        set
        {
            this.autoPopupNotificationPopulationLost = value;
            this.SaveToRegistry("AutoPopupNotificationPopulationLost", this.autoPopupNotificationPopulationLost);
        }
    }

    /// <summary>
    /// QuestBegun and QuestCompleted both start true, as does DeedCompleted after them.
    /// </summary>
    public bool AutoPopupNotificationQuestBegun
    {
        get
        {
            return this.autoPopupNotificationQuestBegun;
        }
        set
        {
            this.autoPopupNotificationQuestBegun = value;
            this.SaveToRegistry("AutoPopupNotificationQuestBegun", this.autoPopupNotificationQuestBegun);
        }
    }

    public bool AutoPopupNotificationQuestCompleted
    {
        get
        {
            return this.autoPopupNotificationQuestCompleted;
        }
        set
        {
            this.autoPopupNotificationQuestCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationQuestCompleted", this.autoPopupNotificationQuestCompleted);
        }
    }

    public bool AutoPopupNotificationDeedCompleted
    {
        get
        {
            return this.autoPopupNotificationDeedCompleted;
        }
        set
        {
            this.autoPopupNotificationDeedCompleted = value;
            this.SaveToRegistry("AutoPopupNotificationDeedCompleted", this.autoPopupNotificationDeedCompleted);
        }
    }

    /// <summary>
    /// Starts true; RebellionRogueFleetCreated after it also starts true.
    /// </summary>
    public bool AutoPopupNotificationRebellionImminent
    {
        get
        {
            return this.autoPopupNotificationRebellionImminent;
        }
        set
        {
            this.autoPopupNotificationRebellionImminent = value;
            this.SaveToRegistry("AutoPopupNotificationRebellionImminent", this.autoPopupNotificationRebellionImminent);
        }
    }

    public bool AutoPopupNotificationRebellionRogueFleetCreated
    {
        get
        {
            return this.autoPopupNotificationRebellionRogueFleetCreated;
        }
        set
        {
            this.autoPopupNotificationRebellionRogueFleetCreated = value;
            this.SaveToRegistry("AutoPopupNotificationRebellionRogueFleetCreated", this.autoPopupNotificationRebellionRogueFleetCreated);
        }
    }

    public bool AutoPopupNotificationRootsColonized
    {
        get
        {
            return this.autoPopupNotificationRootsColonized;
        }
        set
        {
            this.autoPopupNotificationRootsColonized = value;
            this.SaveToRegistry("AutoPopupNotificationRootsColonized", this.autoPopupNotificationRootsColonized);
        }
    }

    /// <summary>
    /// Starts true, while SystemUnderInfluence, two properties below, starts false.
    /// </summary>
    public bool AutoPopupNotificationSystemGainedFromInfluence
    {
        get
        {
            return this.autoPopupNotificationSystemGainedFromInfluence;
        }
        set
        {
            this.autoPopupNotificationSystemGainedFromInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemGainedFromInfluence", this.autoPopupNotificationSystemGainedFromInfluence);
        }
    }

    public bool AutoPopupNotificationSystemLostToInfluence
    {
        get
        {
            return this.autoPopupNotificationSystemLostToInfluence;
        }
        set
        {
            this.autoPopupNotificationSystemLostToInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemLostToInfluence", this.autoPopupNotificationSystemLostToInfluence);
        }
    }

    public bool AutoPopupNotificationSystemUnderInfluence
    {
        get
        {
            return this.autoPopupNotificationSystemUnderInfluence;
        }
        set
        {
            this.autoPopupNotificationSystemUnderInfluence = value;
            this.SaveToRegistry("AutoPopupNotificationSystemUnderInfluence", this.autoPopupNotificationSystemUnderInfluence);
        }
    }

    /// <summary>
    /// The three time-bubble flags all start true.
    /// </summary>
    public bool AutoPopupNotificationTimeBubbleCreated
    {
        get
        {
            return this.autoPopupNotificationTimeBubbleCreated;
        }
        set
        {
            this.autoPopupNotificationTimeBubbleCreated = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleCreated", this.autoPopupNotificationTimeBubbleCreated);
        }
    }

    public bool AutoPopupNotificationTimeBubbleExpired
    {
        get
        {
            return this.autoPopupNotificationTimeBubbleExpired;
        }
        set
        {
            this.autoPopupNotificationTimeBubbleExpired = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleExpired", this.autoPopupNotificationTimeBubbleExpired);
        }
    }

    public bool AutoPopupNotificationTimeBubbleUnused
    {
        get
        {
            return this.autoPopupNotificationTimeBubbleUnused;
        }
        set
        {
            this.autoPopupNotificationTimeBubbleUnused = value;
            this.SaveToRegistry("AutoPopupNotificationTimeBubbleUnused", this.autoPopupNotificationTimeBubbleUnused);
        }
    }

    /// <summary>
    /// Starts true, as do TechnologyUnlocked and TechnologyStageUnlocked.
    /// </summary>
    public bool AutoPopupNotificationTechnologyNeeded
    {
        get
        {
            return this.autoPopupNotificationTechnologyNeeded;
        }
        set
        {
            this.autoPopupNotificationTechnologyNeeded = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyNeeded", this.autoPopupNotificationTechnologyNeeded);
        }
    }

    public bool AutoPopupNotificationTechnologyUnlocked
    {
        get
        {
            return this.autoPopupNotificationTechnologyUnlocked;
        }
        set
        {
            this.autoPopupNotificationTechnologyUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyUnlocked", this.autoPopupNotificationTechnologyUnlocked);
        }
    }

    public bool AutoPopupNotificationTechnologyStageUnlocked
    {
        get
        {
            return this.autoPopupNotificationTechnologyStageUnlocked;
        }
        set
        {
            this.autoPopupNotificationTechnologyStageUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTechnologyStageUnlocked", this.autoPopupNotificationTechnologyStageUnlocked);
        }
    }

    public bool AutoPopupNotificationTradingHeadquarterUnlocked
    {
        get
        {
            return this.autoPopupNotificationTradingHeadquarterUnlocked;
        }
        set
        {
            this.autoPopupNotificationTradingHeadquarterUnlocked = value;
            this.SaveToRegistry("AutoPopupNotificationTradingHeadquarterUnlocked", this.autoPopupNotificationTradingHeadquarterUnlocked);
        }
    }

    /// <summary>
    /// Starts false; SpecialNodeOwned and SpecialNodeLost have the same shape and the same false
    /// default.
    /// </summary>
    public bool AutoPopupNotificationSpecialNodeDiscovered
    {
        get
        {
            return this.autoPopupNotificationSpecialNodeDiscovered;
        }
        set
        {
            this.autoPopupNotificationSpecialNodeDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeDiscovered", this.autoPopupNotificationSpecialNodeDiscovered);
        }
    }

    public bool AutoPopupNotificationSpecialNodeOwned
    {
        get
        {
            return this.autoPopupNotificationSpecialNodeOwned;
        }
        set
        {
            this.autoPopupNotificationSpecialNodeOwned = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeOwned", this.autoPopupNotificationSpecialNodeOwned);
        }
    }

    public bool AutoPopupNotificationSpecialNodeLost
    {
        get
        {
            return this.autoPopupNotificationSpecialNodeLost;
        }
        set
        {
            this.autoPopupNotificationSpecialNodeLost = value;
            this.SaveToRegistry("AutoPopupNotificationSpecialNodeLost", this.autoPopupNotificationSpecialNodeLost);
        }
    }

    /// <summary>
    /// VictoryImminent and AllianceVictoryImminent both start true.
    /// </summary>
    public bool AutoPopupNotificationVictoryImminent
    {
        get
        {
            return this.autoPopupNotificationVictoryImminent;
        }
        set
        {
            this.autoPopupNotificationVictoryImminent = value;
            this.SaveToRegistry("AutoPopupNotificationVictoryImminent", this.autoPopupNotificationVictoryImminent);
        }
    }

    public bool AutoPopupNotificationAllianceVictoryImminent
    {
        get
        {
            return this.autoPopupNotificationAllianceVictoryImminent;
        }
        set
        {
            this.autoPopupNotificationAllianceVictoryImminent = value;
            this.SaveToRegistry("AutoPopupNotificationAllianceVictoryImminent", this.autoPopupNotificationAllianceVictoryImminent);
        }
    }

    public bool AutoPopupNotificationUniquePlanetDiscovered
    {
        get
        {
            return this.autoPopupNotificationUniquePlanetDiscovered;
        }
        set
        {
            this.autoPopupNotificationUniquePlanetDiscovered = value;
            this.SaveToRegistry("AutoPopupNotificationUniquePlanetDiscovered", this.autoPopupNotificationUniquePlanetDiscovered);
        }
    }

    /// <summary>
    /// MetaplotBegun and MetaplotFinished both start true, unlike the narrative pair, where the
    /// completion flag starts false.
    /// </summary>
    public bool AutoPopupNotificationMetaplotBegun
    {
        get
        {
            return this.autoPopupNotificationMetaplotBegun;
        }
        set
        {
            this.autoPopupNotificationMetaplotBegun = value;
            this.SaveToRegistry("AutoPopupNotificationMetaplotBegun", this.autoPopupNotificationMetaplotBegun);
        }
    }

    public bool AutoPopupNotificationMetaplotFinished
    {
        get
        {
            return this.autoPopupNotificationMetaplotFinished;
        }
        set
        {
            this.autoPopupNotificationMetaplotFinished = value;
            this.SaveToRegistry("AutoPopupNotificationMetaplotFinished", this.autoPopupNotificationMetaplotFinished);
        }
    }

    /// <summary>
    /// FactionPactCancelled, PirateEmpireEliminated and both ship-locked flags start true.
    /// </summary>
    public bool AutoPopupNotificationFactionPactCancelled
    {
        get
        {
            return this.autoPopupNotificationFactionPactCancelled;
        }
        set
        {
            this.autoPopupNotificationFactionPactCancelled = value;
            this.SaveToRegistry("AutoPopupNotificationFactionPactCancelled", this.autoPopupNotificationFactionPactCancelled);
        }
    }

    public bool AutoPopupNotificationPirateEmpireEliminated
    {
        get
        {
            return this.autoPopupNotificationPirateEmpireEliminated;
        }
        set
        {
            this.autoPopupNotificationPirateEmpireEliminated = value;
            this.SaveToRegistry("AutoPopupNotificationPirateEmpireEliminated", this.autoPopupNotificationPirateEmpireEliminated);
        }
    }

    public bool AutoPopupNotificationShipLockedFromCombat
    {
        get
        {
            return this.autoPopupNotificationShipLockedFromCombat;
        }
        set
        {
            this.autoPopupNotificationShipLockedFromCombat = value;
            this.SaveToRegistry("AutoPopupNotificationShipLockedFromCombat", this.autoPopupNotificationShipLockedFromCombat);
        }
    }

    public bool AutoPopupNotificationShipLockedReactivated
    {
        get
        {
            return this.autoPopupNotificationShipLockedReactivated;
        }
        set
        {
            this.autoPopupNotificationShipLockedReactivated = value;
            this.SaveToRegistry("AutoPopupNotificationShipLockedReactivated", this.autoPopupNotificationShipLockedReactivated);
        }
    }

    /// <summary>
    /// Starts false, unlike the three flags whose properties follow it.
    /// </summary>
    public bool AutoPopupNotificationFleetActionReady
    {
        get
        {
            return this.autoPopupNotificationFleetActionReady;
        }
        set
        {
            this.autoPopupNotificationFleetActionReady = value;
            this.SaveToRegistry("AutoPopupNotificationFleetActionReady", this.autoPopupNotificationFleetActionReady);
        }
    }

    public bool AutoPopupNotificationNewUnlockedContent
    {
        get
        {
            return this.autoPopupNotificationNewUnlockedContent;
        }
        set
        {
            this.autoPopupNotificationNewUnlockedContent = value;
            this.SaveToRegistry("AutoPopupNotificationNewUnlockedContent", this.autoPopupNotificationNewUnlockedContent);
        }
    }

    public bool AutoPopupNotificationTradingBlockade
    {
        get
        {
            return this.autoPopupNotificationTradingBlockade;
        }
        set
        {
            this.autoPopupNotificationTradingBlockade = value;
            this.SaveToRegistry("AutoPopupNotificationTradingBlockade", this.autoPopupNotificationTradingBlockade);
        }
    }

    /// <summary>
    /// Last flag; starts true. Another flag added after it needs its own field and a property with
    /// a matching key literal, plus a Check method of the same shape if it depends on downloadable
    /// content.
    /// </summary>
    public bool AutoPopupNotificationInformationMessage
    {
        get
        {
            return this.autoPopupNotificationInformationMessage;
        }
        set
        {
            this.autoPopupNotificationInformationMessage = value;
            this.SaveToRegistry("AutoPopupNotificationInformationMessage", this.autoPopupNotificationInformationMessage);
        }
    }

    /// <summary>
    /// Runs as a coroutine: it yields the base binding first, then registers this object as
    /// IGuiNotificationOptionsService, then copies stored values onto every option found for that
    /// interface. Loading happens after registration, so the values read from the registry are
    /// applied to the instance that is already registered.
    /// </summary>
    public override IEnumerator BindServices()
    {
        // Yielding the base enumerator first keeps the base class's binding ahead of this
        // registration and loading.
        yield return base.BindServices();
        // Registers this instance, so code that asks the service container for
        // IGuiNotificationOptionsService gets the object whose fields hold the flags.
        Services.AddService<IGuiNotificationOptionsService>(this);
        // Options are collected through the service interface; a flag that is not among them is
        // not loaded here and keeps its field default.
        Option[] options = Option.GetOptions<IGuiNotificationOptionsService>(false);
        foreach (Option option in options)
        {
            // The key is prefix plus option.PropertyName, the same form SaveToRegistry writes,
            // e.g. UserOptions/Notifications/AutoPopupNotificationQuestBegun. option.Value, read
            // before any stored value is applied, is passed as the default argument, so a key that
            // was never written gives the option back its current value.
            object value = Application.Registry.GetValue<object>((string)GuiNotificationOptionsManager.RegistryPathPrefix + option.PropertyName, option.Value);
            // The loaded value is read as object and handed to the option without any conversion
            // in this loop.
            option.SetValue(value);
        }
    }

    /// <summary>
    /// Finds the property by putting AutoPopup in front of the given name and reads it through
    /// reflection, so callers pass the part after AutoPopup, e.g. "NotificationQuestBegun".
    /// base.GetType() gives the runtime type, so the public properties of a subclass are searched
    /// too.
    /// </summary>
    public bool GetAutoPopupStatus(string notificationName)
    {
        // True is the answer whenever no property matches, so an unknown, misspelled or null name
        // behaves as if auto popup were on; with null, the search string is just AutoPopup, which
        // matches nothing here.
        bool result = true;
        Type type = base.GetType();
        // Type.GetProperty(string) is case-sensitive and sees only public properties, so the
        // private fields are never matched.
        PropertyInfo property = type.GetProperty("AutoPopup" + notificationName);
        if (property != null)
        {
            // The cast requires a bool; a public property with a matching name but another type
            // would throw InvalidCastException here.
            result = (bool)property.GetValue(this, null);
        }
        return result;
    }

    /// <summary>
    /// Builds the property name the same way as GetAutoPopupStatus, but on a miss it does nothing
    /// and reports nothing, so a typo goes unnoticed. On a hit, the property's setter runs, and
    /// that setter also writes the registry.
    /// </summary>
    public void SetAutoPopupStatus(string notificationName, bool state)
    {
        Type type = base.GetType();
        // Called with ("NotificationTimeBubbleExpired", false), this looks up
        // AutoPopupNotificationTimeBubbleExpired.
        PropertyInfo property = type.GetProperty("AutoPopup" + notificationName);
        if (property != null)
        {
            // The bool is boxed for PropertyInfo.SetValue. Going through the setter rather than
            // the field keeps the registry in step with the new value.
            property.SetValue(this, state, null);
        }
    }

    /// <summary>
    /// The single write path for every flag: the key is the prefix plus optionName, and the value
    /// is stored as a bool. Callers pass the property name, not the field name, so every key after
    /// the prefix starts with an upper-case A.
    /// </summary>
    private void SaveToRegistry(string optionName, bool value)
    {
        Application.Registry.SetValue<bool>((string)GuiNotificationOptionsManager.RegistryPathPrefix + optionName, value);
    }

    /// <summary>
    /// Maps the state of one downloadable content to a result with three outcomes. It returns
    /// Success if the content is accessible, FailureDownloadableContentNotAccessible if it is known
    /// but not accessible, and Failure if no GuiDLC comes back for the name.
    /// </summary>
    private OptionTypeConstrainedResult CheckDownloadableContentConstraint(StaticString name)
    {
        // The StaticString is cast to string for the lookup; what this call returns decides the
        // branch below.
        GuiDLC guiDLC = Gui.GuiWrapperProviderService.GetGuiDLC((string)name);
        // A null result skips the accessibility test and falls through to plain Failure rather
        // than the not-accessible failure.
        if (guiDLC != null)
        {
            // Accessibility is a flag set, and either Subscribed or Shared is enough. With
            // Subscribed|Shared, or with Shared alone, one masked value equals its flag and the
            // result is Success; with neither flag set, both tests fail.
            if ((guiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Subscribed) == DownloadableContentAccessibility.Subscribed || (guiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Shared) == DownloadableContentAccessibility.Shared)
            {
                return OptionTypeConstrainedResult.Success;
            }
            return OptionTypeConstrainedResult.FailureDownloadableContentNotAccessible;
        }
        return OptionTypeConstrainedResult.Failure;
    }
}
