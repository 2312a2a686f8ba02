/*
 * Manages a colonized star system: hero assignment, level and rank tracking, improvements, and
 * save/load. A hero is linked both to the system and to the empire's hangar at the system's node,
 * and the hero's system-skill descriptors are mirrored onto the system. The level is derived from
 * a 0-based simulation property after a refresh, and rank descriptors are then added or removed to
 * match it. Save/load code reads and writes each field only when the save's version number has it,
 * and otherwise fills in defaults. Adding and removing improvements keeps encounter data, the
 * simulation children and the cached improvement list in step.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
    // Shared scratch list for saving the encounter entities by name.
    private static List<StaticString> encounterEntitiesSerializationList = new List<StaticString>();

    /// <summary>
    /// Database key that LoadRanks uses to fetch the level-up rule applied to every system.
    /// </summary>
    private static readonly StaticString ColonizedStarSystemLevelUpRule = new StaticString("ColonizedStarSystemLevelUpRule");

    // The simulation property of the level the system has reached, 0-based.
    private static readonly StaticString LevelProperty = new StaticString("Level");

    /// <summary>
    /// Checks run in a fixed order and report only the first failure. A locked node wins over a
    /// blockade, and a blockade wins over an invasion. failureInfo is null only when true is
    /// returned.
    /// </summary>
    public bool CanBeUnassignedFrom(out FailureInfo failureInfo)
    {
        if (this.Node.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        if (IsBeingBlockaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingBlockaded);
            return false;
        }
        if (IsBeingInvaded)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingInvaded);
            return false;
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// Passing the already-assigned hero returns early, so SkillsUpdated is not subscribed twice. A
    /// previous hero has its role cleared before the new one is stored.
    /// </summary>
    public void AssignHero(Hero hero)
    {
        if (AssignedHero == hero)
        {
            return;
        }
        if (AssignedHero != null)
        {
            AssignedHero.SetRole(null);
        }
        AssignedHero = hero;
        AssignedHero.SkillsUpdated += Hero_SkillsUpdated;
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        // The hangar at this node is optional. When it exists, the hero ship and the hangar are
        // linked both ways and the hangar is refreshed so its totals include the ship.
        Hangar hangar = departmentOfDefense.GetHangar(NodePosition);
        if (hangar != null)
        {
            hangar.HeroShip = hero.HeroShip;
            hero.HeroShip.SetGarrison(hangar);
            hangar.Refresh();
        }
        // Descriptors are rebuilt before the change event is raised, so listeners see the new
        // hero's skills already applied.
        RefreshHeroDescriptors();
        OnAssignedHeroChanged();
    }

    /// <summary>
    /// With no argument, the currently assigned hero is unassigned.
    /// </summary>
    public void UnassignHero(Hero hero = null)
    {
        if (hero == null)
        {
            hero = AssignedHero;
        }
        AssignedHero.SkillsUpdated -= Hero_SkillsUpdated;
        AssignedHero = null;
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = departmentOfDefense.GetHangar(NodePosition);
        if (hangar != null)
        {
            // The ship is moved to a phantom garrison before the hangar drops its reference, so it
            // always has a garrison. silent keeps this move from raising its own notifications.
            departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, silent: true);
            hangar.HeroShip = null;
            hangar.Refresh();
        }
        RemoveAllHeroDescriptors();
        OnAssignedHeroChanged();
    }

    /// <summary>
    /// Makes the hero a simulation child of this system and its ship a child of the local hangar.
    /// Both this system and the hero's empire are then refreshed, so values derived from the new
    /// parent are recomputed.
    /// </summary>
    public void BindHeroSimulation(Hero hero)
    {
        AddChild(hero);
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = departmentOfDefense.GetHangar(NodePosition);
        if (hangar != null)
        {
            hangar.AddChild(hero.HeroShip);
            hangar.Refresh();
        }
        hero.AddDescriptor(AssignedHeroDescriptor);
        Refresh();
        hero.Empire.Refresh();
    }

    /// <summary>
    /// Undoes BindHeroSimulation by re-parenting the hero to its empire and the ship to a phantom
    /// garrison. Both sides are refreshed afterwards.
    /// </summary>
    public void UnbindHeroSimulation(Hero hero)
    {
        hero.Empire.AddChild(hero);
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, silent: true);
        hero.RemoveDescriptor(AssignedHeroDescriptor);
        Refresh();
        hero.Empire.Refresh();
    }

    public void OnAssignedHeroChanged()
    {
        if (this.AssignedHeroChanged != null)
        {
            this.AssignedHeroChanged(this, new EventArgs());
        }
    }

    public GameNode GetGameNode()
    {
        return this.Node;
    }

    public GalaxyPosition GetGalaxyPosition()
    {
        return GalaxyPosition;
    }

    /// <summary>
    /// Removes every descriptor of type HeroSkillSystem, whichever hero added it. It does nothing
    /// before the simulation object exists.
    /// </summary>
    public void RemoveAllHeroDescriptors()
    {
        if (base.SimulationObject == null)
        {
            return;
        }
        RemoveDescriptorByType(new StaticString("HeroSkillSystem"));
        Refresh();
    }

    /// <summary>
    /// Rebuilds the system's skill descriptors from scratch: all are removed first, so skills the
    /// hero no longer has do not linger.
    /// </summary>
    private void RefreshHeroDescriptors()
    {
        if (base.SimulationObject == null)
        {
            return;
        }
        RemoveAllHeroDescriptors();
        if (AssignedHero == null)
        {
            return;
        }
        List<SimulationDescriptor> systemSkillDescriptors = AssignedHero.GetSystemSkillDescriptors();
        for (int i = 0; i < systemSkillDescriptors.Count; i++)
        {
            // The type check matters because RemoveAllHeroDescriptors finds these descriptors by
            // type alone. The non-serializable check fits the fact that they are rebuilt from the
            // hero rather than saved with the system.
            Game.Assert(systemSkillDescriptors[i].Type == new StaticString("HeroSkillSystem"), "The SimulationDescriptor '{0}' must be of type 'HeroSkillSystem'", systemSkillDescriptors[i].Name);
            Game.Assert(!systemSkillDescriptors[i].IsSerializable, "The SimulationDescriptor '{0}' must NOT be serializable", systemSkillDescriptors[i].Name);
            AddDescriptor(systemSkillDescriptors[i]);
        }
        // The empire is refreshed as well, because system descriptors can feed values computed at
        // empire level.
        Empire.Refresh();
    }

    /// <summary>
    /// Runs whenever the assigned hero's skill set changes, keeping the mirrored descriptors
    /// current.
    /// </summary>
    private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        RefreshHeroDescriptors();
    }

    /// <summary>
    /// Creates the read-only wrapper once and caches it. The wrapper views the live activeRanks
    /// list, so later ApplyRank/UnapplyRank calls show through it.
    /// </summary>
    public ReadOnlyCollection<RankDefinition> ActiveRanks
    {
        get
        {
            if (readOnlyActiveRanks == null)
            {
                readOnlyActiveRanks = activeRanks.AsReadOnly();
            }
            return readOnlyActiveRanks;
        }
    }

    /// <summary>
    /// SystemLevel is stored as a float and rounded here, so for example 2.6 reads as level 3.
    /// </summary>
    public int Level => Mathf.RoundToInt(GetPropertyValue(SimulationProperties.StarSystem.SystemLevel));

    public bool IsLevelMax
    {
        get
        {
            SimulationProperty property = base.SimulationObject.GetProperty(SimulationProperties.StarSystem.SystemLevel);
            // The level is at its maximum when the rounded value equals the rounded MaxValue of
            // the property's descriptor.
            return Level == Mathf.RoundToInt(property.PropertyDescriptor.MaxValue);
        }
    }

    public LevelUpRuleDefinition LevelUpRule { get; private set; }

    /// <summary>
    /// Created lazily from the simulation object, so it must not be read before that object exists.
    /// </summary>
    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            if (prerequisiteContext == null)
            {
                prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
            }
            return prerequisiteContext;
        }
        private set
        {
            prerequisiteContext = value;
        }
    }

    /// <summary>
    /// The old rule's descriptors are removed before the new rule's are added, so two rules never
    /// stack. Passing null leaves the system with no rule.
    /// </summary>
    public void SetLevelUpRule(LevelUpRuleDefinition levelUpRule)
    {
        if (LevelUpRule != null)
        {
            foreach (SimulationDescriptor oldRuleDescriptor in LevelUpRule.GetDescriptors())
            {
                RemoveDescriptor(oldRuleDescriptor);
            }
        }
        LevelUpRule = levelUpRule;
        if (LevelUpRule == null)
        {
            return;
        }
        foreach (SimulationDescriptor newRuleDescriptor in LevelUpRule.GetDescriptors())
        {
            AddDescriptor(newRuleDescriptor);
        }
    }

    /// <summary>
    /// Wraps the recalculation and notifies the event service only when the rounded level actually
    /// changed and silent is false.
    /// </summary>
    public void UpdateLevel(bool silent)
    {
        int previousLevel = Level;
        UpdateLevel();
        int updatedLevel = Level;
        if (updatedLevel != previousLevel && !silent)
        {
            IEventService levelChangeEventService = Services.GetService<IEventService>();
            // The assertion flags a missing service during development, and the null check still
            // keeps release builds from throwing.
            Game.AssertNotNull(levelChangeEventService);
            if (levelChangeEventService != null)
            {
                levelChangeEventService.Notify(new EventColonizedStarSystemLevelChanged(Empire, this, Level));
            }
        }
    }

    public virtual void UpdateLevel()
    {
        int level = Level;
        // Refresh first so that LevelProperty reflects current modifiers before it is read.
        Refresh();
        int newLevel = (int)GetPropertyValue(LevelProperty);
        // LevelProperty is 0-based and SystemLevel is 1-based. A LevelProperty of 2 becomes
        // SystemLevel 3; with a previous Level of 2, the new value is written and ranks are
        // updated.
        newLevel++;
        if (newLevel != level)
        {
            SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, newLevel);
            // A silent refresh makes Level return the new value before UpdateRanks checks rank
            // validity against it.
            Refresh(silent: true);
            UpdateRanks();
        }
    }

    public void UpdateRanks()
    {
        // Iterates backward because UnapplyRank removes entries from activeRanks during the loop.
        // Each removal skips its own refresh so they are batched.
        for (int rankIndex = activeRanks.Count - 1; rankIndex >= 0; rankIndex--)
        {
            if (!activeRanks[rankIndex].IsLevelValid(Level))
            {
                UnapplyRank(activeRanks[rankIndex], refresh: false);
            }
        }
        // One refresh after all removals, so prerequisite checks below see the system without the
        // dropped ranks.
        Refresh(silent: true);
        // Rank patterns are loaded from the database once and cached. If the database is absent,
        // the method returns after removals only.
        if (rankPatternDefinitions == null)
        {
            IDatabase<RankPatternDefinition> database = Databases.GetDatabase<RankPatternDefinition>();
            if (database == null)
            {
                return;
            }
            rankPatternDefinitions = database.GetValues();
        }
        for (int i = 0; i < rankPatternDefinitions.Length; i++)
        {
            if (!rankPatternDefinitions[i].CheckPrerequisites(PrerequisiteContext))
            {
                continue;
            }
            // ApplyRank ignores ranks that are already active, so re-adding every available rank
            // on each call does not duplicate descriptors.
            foreach (RankDefinition availableRank in rankPatternDefinitions[i].GetAvailableRanks(Level))
            {
                ApplyRank(availableRank, refresh: false);
            }
        }
        Refresh();
    }

    /// <summary>
    /// The duplicate check keeps a rank's descriptors from being added twice. When refresh is
    /// false, the caller must refresh later.
    /// </summary>
    public void ApplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (ActiveRanks.Contains(rankDefinition))
        {
            return;
        }
        foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
        {
            AddDescriptor(descriptor);
        }
        activeRanks.Add(rankDefinition);
        if (refresh)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Descriptors are removed only if the rank was actually active, so unapplying an inactive rank
    /// does nothing.
    /// </summary>
    public void UnapplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (activeRanks.Remove(rankDefinition))
        {
            foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
            {
                RemoveDescriptor(descriptor);
            }
            if (refresh)
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// Order matters: the rule must be in place before the level is computed, and the level before
    /// ranks are chosen. UpdateLevel only updates ranks when the level changes, so the explicit
    /// UpdateRanks call covers an unchanged level. silent avoids a level-change event during
    /// loading.
    /// </summary>
    private void LoadRanks()
    {
        IDatabase<LevelUpRuleDefinition> database = Databases.GetDatabase<LevelUpRuleDefinition>();
        LevelUpRuleDefinition levelUpRuleDefinition = database.GetValue(ColonizedStarSystemLevelUpRule);
        SetLevelUpRule(levelUpRuleDefinition);
        UpdateLevel(silent: true);
        UpdateRanks();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The same call reads in load mode and writes in save mode. Each gated block below is
        // skipped for saves older than the version that introduced that attribute.
        GUID = serializer.SerializeAttribute("GUID", (ulong)GUID);
        if (versionProvider.GetVersionNumber() >= 6)
        {
            OutpostLockedNotified = serializer.SerializeAttribute("OutpostLockedNotified", OutpostLockedNotified);
        }
        if (versionProvider.GetVersionNumber() >= 10)
        {
            // On write, a missing migration source is stored as the zero GUID.
            outpostMigrationSourceGUID = serializer.SerializeAttribute("OutpostMigrationSourceGUID", (OutpostMigrationSource != null) ? OutpostMigrationSource.GUID : GameEntityGUID.Zero);
        }
        else
        {
            // Saves before version 10 read the older attribute name and flag that the migration
            // flux still has to be created.
            needToCreateOutpostMigrationFlux = true;
            outpostMigrationSourceGUID = serializer.SerializeAttribute("ColonyWhichProvidesGrowthViaMigrationGUID", GameEntityGUID.Zero);
        }
        if (versionProvider.GetVersionNumber() >= 8)
        {
            RebellionValue = serializer.SerializeAttribute("RebellionValue", RebellionValue);
        }
        if (versionProvider.GetVersionNumber() >= 9)
        {
            RebellionLuxuryResourceName = (StaticString)serializer.SerializeAttribute("RebellionLuxuryResourceName", (string)RebellionLuxuryResourceName);
        }
        isDecayingImprovements = serializer.SerializeAttribute("IsDecayingImprovements", isDecayingImprovements);
        empireWhoCausedDecayGUID = serializer.SerializeAttribute("EmpireWhoCausedDecayGUID", empireWhoCausedDecayGUID);
        FastForwardedImprovementGUID = serializer.SerializeAttribute("FastForwardedImprovementGUID", FastForwardedImprovementGUID);
        WasStolen = serializer.SerializeAttribute("WasStolen", WasStolen);
        TurnWhenCreated = serializer.SerializeAttribute("TurnWhenCreated", TurnWhenCreated);
        if (versionProvider.GetVersionNumber() >= 14)
        {
            displayedEmpireWhoCausedDecayGUID = serializer.SerializeAttribute("DisplayedEmpireWhoCausedDecayGUID", displayedEmpireWhoCausedDecayGUID);
        }
        else
        {
            // Older saves have no separate displayed value, so it starts equal to the actual
            // decay-causing empire.
            displayedEmpireWhoCausedDecayGUID = empireWhoCausedDecayGUID;
        }
        HasOrbitingFleetEffects = serializer.SerializeAttribute("HasOrbitingFleetEffects", HasOrbitingFleetEffects);
        IsWaitingForGroundBattleOutcome = serializer.SerializeAttribute("IsWaitingForGroundBattleOutcome", IsWaitingForGroundBattleOutcome);
        WasPurposelyRazed = serializer.SerializeAttribute("WasPurposelyRazed", WasPurposelyRazed);
        TurnOfRaze = serializer.SerializeAttribute("TurnOfRaze", TurnOfRaze);
        shipsSpawnPointGUID = serializer.SerializeAttribute("ShipsSpawnPointGUID", shipsSpawnPointGUID);
        populationsSpawnPointGUID = serializer.SerializeAttribute("PopulationsSpawnPointGUID", populationsSpawnPointGUID);
        TurnOfLastTraitorsDestruction = serializer.SerializeAttribute("TurnOfLastTraitorsDestruction", TurnOfLastTraitorsDestruction);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        empireIndex = serializer.SerializeElement("EmpireIndex", empireIndex);
        NodePosition = serializer.SerializeElement("NodePosition", NodePosition);
        State = serializer.SerializeElement("State", State);
        CurrentHappinessStatusSet = (HappinessStatusSetDefinition)serializer.SerializeElement("CurrentHappinessStatusSet", new DatabaseElementSerializer<HappinessStatusSetDefinition>(CurrentHappinessStatusSet, Databases.GetDatabase<HappinessStatusSetDefinition>()));
        // The IsGrowthFrozen element is stepped over without being stored in any field.
        serializer.Skip("IsGrowthFrozen");
        PauseColonizationActionID = serializer.SerializeElement("PauseColonizationActionID", PauseColonizationActionID);
        influenceConversionProgresses = serializer.SerializeElement("InfluenceConversionProgresses", influenceConversionProgresses, "Progress");
        InfluenceState = serializer.SerializeElement("InfluenceState", InfluenceState);
        visionActive = serializer.SerializeElement("VisionActive", visionActive);
        FogOfWarActive = serializer.SerializeElement("FogOfWarActive", FogOfWarActive);
        serializer.SerializeElement("PopulationsByAffinity", PopulationsByAffinity);
        serializer.SerializeElement("PlanetsColonized", planetsColonized, "PlanetColonized");
        starSystemImprovements = serializer.SerializeElement("StarSystemImprovements", starSystemImprovements, "StarSystemImprovement");
        // The static scratch list is shared by every system, so it is cleared before each use. On
        // write it is filled with definition names.
        encounterEntitiesSerializationList.Clear();
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            for (int i = 0; i < encounterEntityDefinitions.Count; i++)
            {
                encounterEntitiesSerializationList.Add(encounterEntityDefinitions[i].Name);
            }
        }
        encounterEntitiesSerializationList = serializer.SerializeElement("EncounterEntities", encounterEntitiesSerializationList, "EncounterEntity");
        // On read, each saved name is looked up in the database. Names that no longer resolve, or
        // a missing database, are silently dropped.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            IDatabase<EncounterEntityDefinition> database = Databases.GetDatabase<EncounterEntityDefinition>();
            EncounterEntityDefinition encounterEntityDefinition = null;
            encounterEntityDefinitions.Clear();
            for (int j = 0; j < encounterEntitiesSerializationList.Count; j++)
            {
                if (database != null && database.TryGetValue(encounterEntitiesSerializationList[j], out encounterEntityDefinition))
                {
                    encounterEntityDefinitions.Add(encounterEntityDefinition);
                }
            }
        }
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            TurnsSinceLastInfluenceEvent = serializer.SerializeElement("TimeSinceLastInfluenceEvent", TurnsSinceLastInfluenceEvent);
        }
        else
        {
            // Saves before version 1 default the counter to 100 turns.
            TurnsSinceLastInfluenceEvent = 100;
        }
        if (versionNumber >= 2)
        {
            recipeImprovements = serializer.SerializeElement("RecipeImprovements", recipeImprovements);
        }
        else
        {
            recipeImprovements = new List<RecipeImprovement>();
        }
        if (versionNumber >= 3)
        {
            privateIsScheduledForDecolonization = serializer.SerializeElement("IsScheduledForDecolonization", privateIsScheduledForDecolonization);
        }
        else
        {
            privateIsScheduledForDecolonization = false;
        }
        if (versionNumber >= 4)
        {
            LeechedResources = serializer.SerializeElement("LeechedResources", LeechedResources);
        }
        else
        {
            LeechedResources = new List<StaticString>();
        }
        // Saves before version 5 carry no ownership data, so it is derived from State. Colony and
        // Ghost get full ownership, while Outpost and Lost get none. None or an unknown state
        // throws, aborting the load.
        if (versionNumber < 5 && serializer.Mode == Serializer.SerializationMode.Read)
        {
            switch (State)
            {
            case StarSystemState.Colony:
            case StarSystemState.Ghost:
                SetFullOwnership(silent: false);
                break;
            case StarSystemState.Outpost:
            case StarSystemState.Lost:
                SetNoOwnership(silent: false);
                break;
            case StarSystemState.None:
                throw new ArgumentException(State.ToString());
            default:
                throw new ArgumentOutOfRangeException(State.ToString());
            }
        }
        // Defaults come from the current spaceport when there is one. Otherwise they are an empty
        // dictionary and a zero destination, which older saves keep.
        Dictionary<StaticString, Population> dictionary = ((Spaceport != null) ? Spaceport.PopulationsByAffinity : new Dictionary<StaticString, Population>());
        ulong spaceportDestinationGUID = (ulong)((Spaceport != null && Spaceport.CurrentDestination != null) ? Spaceport.CurrentDestination.GUID : GameEntityGUID.Zero);
        if (versionProvider.GetVersionNumber() >= 7)
        {
            dictionary = serializer.SerializeElement("SpaceportPopulationsByAffinity", dictionary);
            spaceportDestinationGUID = serializer.SerializeElement("SpaceportDestinationGUID", spaceportDestinationGUID);
        }
        // A spaceport is created only if none exists yet, using the values just read or the
        // defaults.
        if (Spaceport == null)
        {
            Spaceport = new Spaceport(dictionary, (GameEntityGUID)spaceportDestinationGUID);
        }
        if (versionProvider.GetVersionNumber() >= 9)
        {
            // Durations are gathered from the current actions first, so write mode has data to
            // store. In read mode the serialized dictionary replaces them.
            rebellionSuppressionActionDurations = ((RebellionSuppressionActions != null) ? RebellionSuppressionActions.ToDictionary((RebellionSuppressionAction action) => action.Name, (RebellionSuppressionAction action) => action.Duration) : new Dictionary<StaticString, int>());
            rebellionSuppressionActionDurations = serializer.SerializeElement("RebellionSuppressionActionDurations", rebellionSuppressionActionDurations);
        }
        if (versionProvider.GetVersionNumber() >= 10)
        {
            OutpostMigrationFlux = serializer.SerializeElement("OutpostMigrationFlux", OutpostMigrationFlux);
        }
        if (versionProvider.GetVersionNumber() >= 11)
        {
            Supervisor = serializer.SerializeElement("Supervisor", Supervisor);
        }
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            // For saves up to version 11, the old LocalManpower value is carried over as the base
            // value of SystemManpowerStock.
            if (versionProvider.GetVersionNumber() <= 11)
            {
                float propertyValue = GetPropertyValue("LocalManpower");
                SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, propertyValue);
                Refresh(silent: true);
            }
        }
        else if (planetsColonized.Count == 0 && State != StarSystemState.Lost && GetType() == typeof(ColonizedStarSystem))
        {
            Diagnostics.LogError("Serializing corrupted star system #{0} of empire {1}", GUID, EmpireIndex);
        }
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            // After reading, planets, improvements and populations are attached again as
            // simulation children of this system.
            for (int k = 0; k < planetsColonized.Count; k++)
            {
                AddChild(planetsColonized[k]);
            }
            for (int l = 0; l < starSystemImprovements.Count; l++)
            {
                AddChild(starSystemImprovements[l]);
            }
            foreach (KeyValuePair<StaticString, Population> item in PopulationsByAffinity)
            {
                AddChild(item.Value);
            }
        }
        if (versionProvider.GetVersionNumber() >= 13)
        {
            lastInvasionTurnPerEmpireIndex = serializer.SerializeElement("LastInvasionTurnPerEmpireIndex", lastInvasionTurnPerEmpireIndex);
        }
        if (versionProvider.GetVersionNumber() >= 15)
        {
            Citadel = serializer.SerializeElement("Citadel", Citadel);
        }
        if (versionProvider.GetVersionNumber() >= 16)
        {
            Visibility = serializer.SerializeElement("Visibility", Visibility);
        }
        if (versionProvider.GetVersionNumber() >= 17)
        {
            visibilitySlaveToNode = serializer.SerializeElement("VisibilitySlaveToNode", visibilitySlaveToNode);
        }
        else
        {
            // Older saves follow the node's visibility exactly when no own Visibility was loaded.
            visibilitySlaveToNode = Visibility == null;
        }
    }

    public virtual bool CanBuildPlanetImprovements => State == StarSystemState.Colony;

    public GameEntityGUID FastForwardedImprovementGUID { get; set; }

    /// <summary>
    /// A GUID already in the list is only logged, and the improvement is still added. The
    /// improvement's encounter entities and global effects are registered on the system before the
    /// improvement is attached as a child.
    /// </summary>
    public void AddStarSystemImprovement(StarSystemImprovement starSystemImprovement)
    {
        for (int i = 0; i < StarSystemImprovements.Count; i++)
        {
            if (StarSystemImprovements[i].GUID == starSystemImprovement.GUID)
            {
                Game.LogError("Cannot add starSystemImprovement {0} : A StarSystemImprovement of GUID {1} already exists : {2}", starSystemImprovement, starSystemImprovement.GUID, StarSystemImprovements[i]);
            }
        }
        foreach (EncounterEntityDefinition encounterEntity in starSystemImprovement.GetEncounterEntities())
        {
            AddEncounterEntityDefinition(encounterEntity);
        }
        foreach (SimulationDescriptor encounterGlobalEffectDescriptor in starSystemImprovement.GetEncounterGlobalEffectDescriptors())
        {
            AddEncounterGlobalEffectDescriptor(encounterGlobalEffectDescriptor);
        }
        InternalAddStarSystemImprovement(starSystemImprovement);
        AddChild(starSystemImprovement);
    }

    /// <summary>
    /// Finds the first improvement with the given GUID and delegates to the overload. Returns false
    /// when none matches. erased defaults to true here.
    /// </summary>
    public bool RemoveStarSystemImprovement(GameEntityGUID starSystemImprovementGUID, bool erased = true)
    {
        for (int i = 0; i < starSystemImprovements.Count; i++)
        {
            if (starSystemImprovements[i].GUID == starSystemImprovementGUID)
            {
                return RemoveStarSystemImprovement(starSystemImprovements[i], erased);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false without side effects when the improvement is not in the list. Otherwise its
    /// encounter entities and global effects are removed first.
    /// </summary>
    public bool RemoveStarSystemImprovement(StarSystemImprovement starSystemImprovement, bool erased)
    {
        if (starSystemImprovements.Remove(starSystemImprovement))
        {
            foreach (EncounterEntityDefinition encounterEntity in starSystemImprovement.GetEncounterEntities())
            {
                RemoveEncounterEntityDefinition(encounterEntity);
            }
            foreach (SimulationDescriptor encounterGlobalEffectDescriptor in starSystemImprovement.GetEncounterGlobalEffectDescriptors())
            {
                RemoveEncounterGlobalEffectDescriptor(encounterGlobalEffectDescriptor);
            }
            // When erased is true, the improvement is unregistered (including from the
            // eternal-improvement service if it is eternal) and disposed. When false, it is only
            // detached and stays registered.
            if (erased)
            {
                if (starSystemImprovement.IsEternal)
                {
                    IEternalImprovementManagementService eternalImprovementService = Services.GetService<IEternalImprovementManagementService>();
                    Game.AssertNotNull(eternalImprovementService);
                    eternalImprovementService.UnregisterEternalImprovement(starSystemImprovement);
                }
                IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(entityRepositoryService);
                entityRepositoryService.Unregister(starSystemImprovement);
                starSystemImprovement.Dispose();
            }
            RemoveChild(starSystemImprovement);
            // Clearing the cache makes the combined improvement list rebuild on next use. The
            // refresh is skipped for a destroyed system.
            cachedAllImprovements = null;
            if (!Destroyed)
            {
                Refresh();
            }
            OnStarSystemImprovementCollectionChange(CollectionChangeAction.Remove, starSystemImprovement);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The first additional GUID of the construction becomes the new entity's GUID and is recorded
    /// in FastForwardedImprovementGUID. Star-system improvements are created only if their
    /// definition allows fast-forwarding. Other cases record the zero GUID.
    /// </summary>
    public void CreateFastForwardedImprovement(Construction constructionInProgress)
    {
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityRepositoryService);
        GameEntityGUID gameEntityGUID = constructionInProgress.AdditionalGUIDs[0];
        if (constructionInProgress.ConstructibleElement is StarSystemImprovementDefinition && ((StarSystemImprovementDefinition)constructionInProgress.ConstructibleElement).CanBeFastForwarded)
        {
            StarSystemImprovement starSystemImprovement = departmentOfTheInterior.CreateStarSystemImprovement(constructionInProgress.ConstructibleElement, constructionInProgress.AdditionalGUIDs[0], this);
            ApplyFastForwardedDescriptor(starSystemImprovement);
            AddStarSystemImprovement(starSystemImprovement);
        }
        else if (constructionInProgress.ConstructibleElement is PlanetImprovementDefinition)
        {
            // If the target planet cannot be found, the method logs and returns without changing
            // FastForwardedImprovementGUID.
            if (!entityRepositoryService.TryGetValue<ColonizedPlanet>(constructionInProgress.ConstructionContext.GUID, out var constructionPlanet))
            {
                Game.LogError("Could not retrieve entity #{0}", constructionInProgress.ConstructionContext.GUID);
                return;
            }
            PlanetImprovement planetImprovement = departmentOfTheInterior.CreatePlanetImprovement(constructionInProgress.ConstructibleElement, constructionInProgress.AdditionalGUIDs[0]);
            ApplyFastForwardedDescriptor(planetImprovement);
            departmentOfTheInterior.AddPlanetImprovement(constructionPlanet, planetImprovement);
        }
        else
        {
            gameEntityGUID = GameEntityGUID.Zero;
        }
        FastForwardedImprovementGUID = gameEntityGUID;
    }

    /// <summary>
    /// Removes the improvement recorded by CreateFastForwardedImprovement through the matching path
    /// for its kind. The recorded GUID is reset to zero even if no entity was found. Nothing
    /// happens on a destroyed system.
    /// </summary>
    public void DestroyFastForwardedImprovement()
    {
        if (!Destroyed)
        {
            IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(entityRepositoryService);
            if (entityRepositoryService.TryGetValue<Improvement>(FastForwardedImprovementGUID, out var fastForwardedImprovement))
            {
                if (fastForwardedImprovement is StarSystemImprovement starSystemImprovement)
                {
                    RemoveStarSystemImprovement(starSystemImprovement, erased: true);
                }
                else if (fastForwardedImprovement is PlanetImprovement planetImprovement)
                {
                    ColonizedPlanet improvedPlanet = planetImprovement.Context as ColonizedPlanet;
                    Game.AssertNotNull(improvedPlanet);
                    departmentOfTheInterior.RemovePlanetImprovement(improvedPlanet, planetImprovement);
                }
            }
            FastForwardedImprovementGUID = GameEntityGUID.Zero;
        }
    }

    /// <summary>
    /// Linear search by GUID. Returns null when no star-system improvement matches.
    /// </summary>
    public StarSystemImprovement GetStarSystemImprovementByGUID(GameEntityGUID guid)
    {
        for (int i = 0; i < StarSystemImprovements.Count; i++)
        {
            if (StarSystemImprovements[i].GUID == guid)
            {
                return StarSystemImprovements[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The child is attached on every call, but the list gets the improvement only once. The level
    /// is then recomputed, and silent suppresses both the level-change event and the
    /// collection-change event.
    /// </summary>
    public virtual void AddRecipeImprovement(RecipeImprovement recipeImprovement, bool silent = false)
    {
        AddChild(recipeImprovement);
        if (!recipeImprovements.Contains(recipeImprovement))
        {
            recipeImprovements.Add(recipeImprovement);
            cachedAllImprovements = null;
        }
        recipeImprovement.Context = this;
        UpdateLevel(silent);
        if (!silent)
        {
            OnRecipeImprovementCollectionChange(CollectionChangeAction.Add, recipeImprovement);
        }
    }

    /// <summary>
    /// Returns false when the improvement is not held. With dispose set, it is also unregistered
    /// and disposed. After removal the level is recomputed silently.
    /// </summary>
    public bool RemoveRecipeImprovement(RecipeImprovement recipeImprovement, bool dispose)
    {
        if (recipeImprovements.Remove(recipeImprovement))
        {
            if (dispose)
            {
                IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(entityRepositoryService);
                entityRepositoryService.Unregister(recipeImprovement);
                recipeImprovement.Dispose();
            }
            cachedAllImprovements = null;
            RemoveChild(recipeImprovement);
            Refresh();
            UpdateLevel(silent: true);
            OnStarSystemImprovementCollectionChange(CollectionChangeAction.Remove, recipeImprovement);
            return true;
        }
        return false;
    }
}
