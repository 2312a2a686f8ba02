/*
 * Models one ship as a simulation object whose computed properties (level, health, manpower,
 * movement and others) come from descriptors and from child section objects. A ship is built from
 * a design: BindShipDesign creates one section per section definition, applies the design's
 * descriptors and level-up rule, and applies slot-link effects between modules. Loading a save
 * runs in stages: the serialize methods restore raw state, Load resolves the design by GUID and
 * loads the sections, and LoadGame fixes up data from older save versions. Level-ups and ranks add
 * or remove descriptors and then refresh the simulation. A static name list is shared by every
 * ship as scratch space during element serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Save version 5. Version checks below: PreviousNodePosition is read from version 2 on, manpower
/// is migrated when reading version 2 or older, UserName is read from version 4 on, and versions
/// below 5 get their industry cost computed in LoadGame.
/// </summary>
[SerializationVersion(5)]
public class Ship : SimulationObjectWrapper, ICostResolutionContext, IRankHolder, IGameEntity, IEmpireProvider, IEntityActionInitiator, ILevelHolder
{
    /// <summary>
    /// Ranks whose descriptors are currently on the ship. ApplyRank and UnapplyRank keep this list
    /// and the descriptors in step, and ActiveRanks exposes it read-only.
    /// </summary>
    private readonly List<RankDefinition> activeRanks = new List<RankDefinition>();
    
    /// <summary>
    /// Scratch list for ComputeRangeEfficiencies: the names of the non-hidden targeting ranges,
    /// rebuilt on every call.
    /// </summary>
    private readonly List<StaticString> rangeKeys = new List<StaticString>();
    
    /// <summary>
    /// Per range, the total offensive power with no range penalty applied. ComputeRangeEfficiencies
    /// divides by these totals to turn sums into ratios.
    /// </summary>
    private readonly Dictionary<StaticString, float> rangeEfficienciesNoPenaltyDictionary = new Dictionary<StaticString, float>();
    
    /// <summary>
    /// Descriptors added by the bound design. They are kept so UnbindShipDesign can remove them,
    /// and their names are saved so a loaded ship can rebuild this list from the descriptor
    /// database.
    /// </summary>
    private readonly List<SimulationDescriptor> descriptorsGivenByShipDesign = new List<SimulationDescriptor>();
    
    /// <summary>
    /// Created on first access to ActiveRanks. It wraps activeRanks, so it always shows the list's
    /// current contents.
    /// </summary>
    private ReadOnlyCollection<RankDefinition> readOnlyActiveRanks;
    
    /// <summary>
    /// Name of the base descriptor that BuildSimulationObject looks up and adds to every ship built
    /// with a GUID.
    /// </summary>
    static readonly StaticString shipGenericSimulationClass = new StaticString("ClassShip");
    
    /// <summary>
    /// Static scratch list shared by all ships. SerializeElements clears it and refills it on each
    /// call, so its contents are only meaningful during one call.
    /// </summary>
    private static List<StaticString> descriptorNamesGivenByShipDesign = new List<StaticString>();
    
    /// <summary>
    /// Tags below are tested against SimulationObject.Tags by the matching boolean properties
    /// further down.
    /// </summary>
    public static readonly StaticString CannotBeScrappedTag = new StaticString("CannotBeScrapped");
    
    public static readonly StaticString AlwaysInAFleetTag = new StaticString("AlwaysInAFleet");
    
    public static readonly StaticString AlwaysInSameFleetTag = new StaticString("AlwaysInSameFleet");
    
    public static readonly StaticString ShipMustBeAloneTag = new StaticString("ShipMustBeAlone");
    
    public static readonly StaticString OnlyOneOfRolePerFleetTag = new StaticString("OnlyOneOfRolePerFleet");
    
    public static readonly StaticString OnlyOneOfRolePerEncounterGroupTag = new StaticString("OnlyOneOfRolePerEncounterGroup");
    
    public static readonly StaticString ShipSizeDescriptorType = new StaticString("ShipSize");
    
    public static readonly StaticString ShipSizeSmall = new StaticString("ShipSizeSmall");
    
    public static readonly StaticString ShipSizeMedium = new StaticString("ShipSizeMedium");
    
    public static readonly StaticString ShipSizeLarge = new StaticString("ShipSizeLarge");
    
    public static readonly StaticString ShipSizeMothership = new StaticString("ShipSizeMothership");

    public static readonly StaticString ShipLevelDescriptorType = new StaticString("ShipLevel");
    
    /// <summary>
    /// Also used as a tag: IsJuggernaut checks for it on the simulation object.
    /// </summary>
    public static readonly StaticString ShipSizeJuggernaut = new StaticString("ShipSizeJuggernaut");
    
    /// <summary>
    /// Checked as a tag by CanBeCapturedAfterEncounter. Its presence means the ship cannot be
    /// captured.
    /// </summary>
    public static readonly StaticString CannotBeCapturedAfterBattleDescriptorName = new StaticString("CannotBeCapturedAfterBattle");
    
    /// <summary>
    /// Private tags tested by IsCivilianShip, IsSuperColonizer, IsIndestructible and
    /// IsLockedInGarrison.
    /// </summary>
    private static readonly StaticString ReadOnlyShipRoleTypeCivilianTag = new StaticString("ShipRoleTypeCivilian");
    
    private static readonly StaticString ReadOnlyShipRoleSuperColonizerTag = new StaticString("ShipRoleSuperColonizer");
    
    private static readonly StaticString ReadOnlyShipTypeIndestructibleTag = new StaticString("ShipTypeIndestructible");
    
    private static readonly StaticString ReadOnlyShipStateLockedInGarrisonTag = new StaticString("ShipStateLockedInGarrison");

    /// <summary>
    /// Rank patterns cached from the database on the first successful UpdateRanks. If the database
    /// is missing, this stays null and the lookup is tried again on the next call.
    /// </summary>
    private RankPatternDefinition[] rankPatternDefinitions;
    
    /// <summary>
    /// Design GUID as written to or read from the attributes. Load uses it to find the design again
    /// when ShipDesign is not set.
    /// </summary>
    private GameEntityGUID serializeShipDesignGUID;
    
    /// <summary>
    /// Set during attribute serialization when the save version is below 5. When true, LoadGame
    /// computes the industry cost.
    /// </summary>
    private bool hasNoIndustryCost;
    
    /// <summary>
    /// Snapshot of manpower values from the previous CheckForManpowerPropertyChange call. All three
    /// start at 0, so the first check reports a change when any value is non-zero.
    /// </summary>
    private float lastMaximumShipManpowerRefillRate;
    
    private float lastMaximumShipManpower;
    
    private float lastShipManpowerStock;
    
    /// <summary>
    /// Created in Load by BuildPrerequisiteContext. Until then it is null, and UpdateRanks checks
    /// prerequisites against that null context.
    /// </summary>
    protected PrerequisiteContext prerequisiteContext;
    
    /// <summary>
    /// Set to true at the start of Load.
    /// </summary>
    protected bool loaded;
    
    /// <summary>
    /// The simulation object is named "Ship#" followed by the GUID. PreviousNodePosition starts as
    /// Invalid so that the first SetGarrison with a fleet records that fleet's position.
    /// </summary>
    public Ship(GameEntityGUID guid, ModifierForwardType modifierForward = ModifierForwardType.Self) : base(new StaticString("Ship#" + guid), modifierForward)
    {
        this.GUID = guid;
        this.PreviousNodePosition = NodePosition.Invalid;
        // Adds the generic ship descriptor and refreshes, so base properties exist before any
        // design is bound.
        this.BuildSimulationObject();
        this.PreferredFlotillaIndex = -1;
        this.UserName = string.Empty;
    }
    
    /// <summary>
    /// Sets only the flotilla index and user name defaults. It does not call BuildSimulationObject,
    /// so the generic ship descriptor is not added here.
    /// </summary>
    protected Ship()
    {
        this.PreferredFlotillaIndex = -1;
        this.UserName = string.Empty;
    }
    
    /// <summary>
    /// Comes from the garrison, so a ship outside any garrison has no empire. Many members below
    /// test for null before using it.
    /// </summary>
    public virtual Empire Empire
    {
        get
        {
            return (this.Garrison == null) ? null : this.Garrison.Empire;
        }
    }
    
    SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }
    
    /// <summary>
    /// The ship is its own stock location, so stock-related lookups resolve against its own
    /// simulation object.
    /// </summary>
    public IGameEntity StockLocation
    {
        get
        {
            return this;
        }
    }
    
    public SimulationObject StockLocationSimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }
    
    /// <summary>
    /// Kept as a serialized attribute. It is set and read outside this class.
    /// </summary>
    public int TurnOfLastObliteratorFire { get; set; }
    
    /// <summary>
    /// Returns -1 when there is no destruction module or no end-turn service. Otherwise it returns
    /// the turns left until the charge completes, floored at 0. The base charge time is scaled by
    /// the empire's game-speed multiplier and rounded up. Example: start turn 10, 4 turns with
    /// multiplier 1.5 gives ceil(6) = 6, so the weapon is charged at turn 16; at turn 13 the result
    /// is 3, and at turn 20 it is 0. Empire is read here, so the ship needs an empire when a
    /// destruction module exists.
    /// </summary>
    public int GetRemainingChargeTurns()
    {
        Module moduleByCategoryName = this.GetModuleByCategoryName(Module.ModuleCategoryDestruction);
        if (moduleByCategoryName != null)
        {
            IEndTurnService service = Services.GetService<IEndTurnService>();
            if (service != null)
            {
                int chargeStartTurn = (int)moduleByCategoryName.GetPropertyValue(SimulationProperties.ShipModule_Destruction.StartChargeTurn);
                int turnsBeforeDestruction = Mathf.CeilToInt(moduleByCategoryName.GetPropertyValue(SimulationProperties.ShipModule_Destruction.TurnsBeforeDestruction) * this.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                int turnCharged = chargeStartTurn + turnsBeforeDestruction;
                return Math.Max(turnCharged - service.Turn, 0);
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Restarts the charge countdown from the given turn. It does nothing when the ship has no
    /// destruction module.
    /// </summary>
    public void RefreshDestructionCharge(int startChargeTurn)
    {
        Module moduleByCategoryName = this.GetModuleByCategoryName(Module.ModuleCategoryDestruction);
        if (moduleByCategoryName != null)
        {
            moduleByCategoryName.SetPropertyBaseValue(SimulationProperties.ShipModule_Destruction.StartChargeTurn, (float)startChargeTurn);
        }
    }
    
    /// <summary>
    /// True only when charging has finished. A ship without a destruction module gets -1 and
    /// therefore false.
    /// </summary>
    public bool HasAChargedDestructionWeapon()
    {
        return this.GetRemainingChargeTurns() == 0;
    }
    
    /// <summary>
    /// Planet destruction depends only on having a module in the destruction category, not on its
    /// charge state.
    /// </summary>
    public bool CanDestroyPlanets()
    {
        Module moduleByCategoryName = this.GetModuleByCategoryName(Module.ModuleCategoryDestruction);
        return moduleByCategoryName != null;
    }
    
    public LevelUpRuleDefinition LevelUpRule { get; private set; }
    
    /// <summary>
    /// The level is stored as a float property and rounded to the nearest integer here.
    /// </summary>
    public int Level
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.Level));
        }
    }
    
    /// <summary>
    /// The getter returns the computed property value, while the setter writes the base value.
    /// </summary>
    public float Experience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.Experience);
        }
        private set
        {
            base.SetPropertyBaseValue(SimulationProperties.Ship.Experience, value);
        }
    }
    
    public float NextLevelRequestedExperience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.NextLevelRequestedExperience);
        }
    }
    
    public float ExperiencePerTurn
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.ExperiencePerTurn);
        }
    }
    
    /// <summary>
    /// Creates the wrapper lazily once and then reuses it.
    /// </summary>
    public ReadOnlyCollection<RankDefinition> ActiveRanks
    {
        get
        {
            return this.readOnlyActiveRanks ?? (this.readOnlyActiveRanks = this.activeRanks.AsReadOnly());
        }
    }
    
    /// <summary>
    /// Swaps rules by first removing every descriptor of the current rule and then adding those of
    /// the new one. Passing null only removes, which is how UnbindShipDesign clears the rule.
    /// </summary>
    public void SetLevelUpRule(LevelUpRuleDefinition levelUpRule)
    {
        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor descriptor in this.LevelUpRule.GetDescriptors())
            {
                this.RemoveDescriptor(descriptor);
            }
        }
        this.LevelUpRule = levelUpRule;
        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor descriptor2 in this.LevelUpRule.GetDescriptors())
            {
                this.AddDescriptor(descriptor2, false);
            }
        }
    }
    
    public void UpdateLevel()
    {
        // Refreshes before reading, so Level, Experience and NextLevelRequestedExperience reflect
        // the latest descriptors.
        this.Refresh(false);
        int newLevel = this.Level;
        if (this.LevelUpRule != null)
        {
            float newExperience = this.Experience;
            float levelUpExperience = this.NextLevelRequestedExperience;
            bool levelUp = false;
            // Several levels can be gained at once, and leftover experience carries over. For
            // example, 250 experience against a constant requirement of 100 gives two levels and
            // keeps 50. Every step subtracts the requirement of the current level, re-read after
            // each level gained, and the loop stops early once the rule refuses the next level.
            while (newExperience >= levelUpExperience && this.LevelUpRule.CanLevelUp(newLevel))
            {
                levelUp = true;
                newLevel++;
                newExperience -= levelUpExperience;
                // The new level is written and refreshed before the requirement is read again, so
                // each loop step uses the requirement of the level just reached. Ranks are updated
                // at every level gained, not only at the end.
                this.SetPropertyBaseValue(SimulationProperties.Ship.Level, (float)newLevel);
                this.Refresh(true);
                this.UpdateRanks();
                levelUpExperience = this.NextLevelRequestedExperience;
            }
            // Leftover experience is written only when at least one level was gained. Otherwise
            // the stored experience is left as it was.
            if (levelUp)
            {
                base.SimulationObject.SetPropertyBaseValue(SimulationProperties.Ship.Experience, newExperience);
                this.Refresh(false);
                IEventService eventService = Services.GetService<IEventService>();
                // The level-up event is raised only when an event service exists and the ship
                // belongs to an empire.
                if (eventService != null && this.Empire != null)
                {
                    eventService.Notify(new EventShipLevelup(this.Empire, this));
                }
            }
        }
    }
    
    /// <summary>
    /// Removes ranks whose level range no longer fits the current level, then adds every rank
    /// offered by the patterns whose prerequisites pass.
    /// </summary>
    public void UpdateRanks()
    {
        // Walks backwards because UnapplyRank removes entries from activeRanks during the loop.
        for (int i = this.activeRanks.Count - 1; i >= 0; i--)
        {
            if (!this.activeRanks[i].IsLevelValid(this.Level))
            {
                this.UnapplyRank(this.activeRanks[i], false);
            }
        }
        // Refreshes after removing descriptors so the prerequisite checks below see the ship
        // without the dropped ranks.
        this.Refresh(true);
        if (this.rankPatternDefinitions == null)
        {
            IDatabase<RankPatternDefinition> database = Databases.GetDatabase<RankPatternDefinition>(false);
            if (database == null)
            {
                return;
            }
            this.rankPatternDefinitions = database.GetValues();
        }
        // ApplyRank skips ranks that are already active, so a rank offered by several patterns, or
        // already held, is applied only once.
        for (int j = 0; j < this.rankPatternDefinitions.Length; j++)
        {
            if (!this.rankPatternDefinitions[j].CheckPrerequisites(this.prerequisiteContext))
            {
                continue;
            }
            foreach (RankDefinition rankDefinition in this.rankPatternDefinitions[j].GetAvailableRanks(this.Level))
            {
                this.ApplyRank(rankDefinition, false);
            }
        }
        this.Refresh(false);
    }
    
    /// <summary>
    /// The early return keeps each rank's descriptors from being applied twice.
    /// </summary>
    public void ApplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (this.ActiveRanks.Contains(rankDefinition))
        {
            return;
        }
        foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
        {
            this.SwapDescriptor(descriptor);
        }
        this.activeRanks.Add(rankDefinition);
        if (refresh)
        {
            this.Refresh(false);
        }
    }
    
    /// <summary>
    /// Descriptors are removed only when the rank was actually in the active list. Removing a rank
    /// that is not active has no effect.
    /// </summary>
    public void UnapplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if (this.activeRanks.Remove(rankDefinition))
        {
            foreach (SimulationDescriptor descriptor in rankDefinition.GetDescriptors())
            {
                this.RemoveDescriptor(descriptor);
            }
            if (refresh)
            {
                this.Refresh(false);
            }
        }
    }
    
    /// <summary>
    /// Adds experience and then runs UpdateLevel, which may grant several levels at once.
    /// </summary>
    public void AddExperience(float amount)
    {
        Game.Log("Add {0} experience to ship {1}", new object[]
        {
            amount, this
        });
        this.Experience += amount;
        this.UpdateLevel();
    }
    
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        // Takes the GUID from the current design before writing. When reading, the serialized
        // value replaces it and Load resolves it later.
        if (this.ShipDesign != null)
        {
            this.serializeShipDesignGUID = this.ShipDesign.GUID;
        }
        this.serializeShipDesignGUID = serializer.SerializeAttribute<GameEntityGUID>("ShipDesignGUID", this.serializeShipDesignGUID);
        this.PreferredFlotillaIndex = serializer.SerializeAttribute<int>("PreferredFlotillaIndex", this.PreferredFlotillaIndex);

        var version = versionProvider.GetVersionNumber();
        // UserName exists only in version 4 and later. Older saves keep the empty default set by
        // the constructors.
        if (version >= 4)
        {
            this.UserName = serializer.SerializeAttribute<string>("UserName", this.UserName);
        }

        this.TurnOfLastObliteratorFire = serializer.SerializeAttribute<int>("TurnOfLastObliteratorFire", this.TurnOfLastObliteratorFire);

        // Evaluated on both reading and writing. It matters after a read of a pre-5 save, when
        // LoadGame then computes the missing industry cost.
        this.hasNoIndustryCost = version < 5;
    }
    
    /// <summary>
    /// Element order matters for reading: sections, population, level-up rule, design descriptor
    /// names, then, from version 2, the previous node position.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (this.Disposed)
        {
            Diagnostics.LogError("Trying to serialize a disposed ship");
        }
        base.SerializeElements(serializer, versionProvider);
        this.Sections = serializer.SerializeElement<ShipSection>("Sections", this.Sections, "Section");
        // Sections read from a save are attached as children here. On write they are already
        // children.
        if (serializer.Mode == Serializer.SerializationMode.Read && this.Sections != null)
        {
            for (int i = 0; i < this.Sections.Length; i++)
            {
                base.AddChild(this.Sections[i]);
            }
        }
        this.PopulationOnBoard = serializer.SerializeElement<TransitingPopulation>("PopulationOnBoard", this.PopulationOnBoard, "TransitingPopulation");
        // The level-up rule is stored as a database reference and resolved through the
        // LevelUpRuleDefinition database when read.
        this.LevelUpRule = (LevelUpRuleDefinition)serializer.SerializeElement<DatabaseElementSerializer<LevelUpRuleDefinition>>("LevelUpRuleReference", new DatabaseElementSerializer<LevelUpRuleDefinition>(this.LevelUpRule, Databases.GetDatabase<LevelUpRuleDefinition>(false)));
        // Cleared on both read and write. On write it is filled with the names of the design-given
        // descriptors; on read the serializer fills it.
        Ship.descriptorNamesGivenByShipDesign.Clear();
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            for (int j = 0; j < this.descriptorsGivenByShipDesign.Count; j++)
            {
                Ship.descriptorNamesGivenByShipDesign.Add(this.descriptorsGivenByShipDesign[j].Name);
            }
        }
        Ship.descriptorNamesGivenByShipDesign = serializer.SerializeElement<StaticString>("DescriptorsGivenByShipDesign", Ship.descriptorNamesGivenByShipDesign, "DescriptorName");
        // Turns the stored names back into descriptors. A name not found in the database, or a
        // missing database, is skipped without error.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor shipDesignDescriptor = null;
            for (int k = 0; k < Ship.descriptorNamesGivenByShipDesign.Count; k++)
            {
                StaticString key = Ship.descriptorNamesGivenByShipDesign[k];
                if (database != null && database.TryGetValue(key, out shipDesignDescriptor))
                {
                    this.descriptorsGivenByShipDesign.Add(shipDesignDescriptor);
                }
            }
        }
        var version = versionProvider.GetVersionNumber();
        if (version >= 2)
        {
            this.PreviousNodePosition = serializer.SerializeElement<NodePosition>("PreviousNodePosition", this.PreviousNodePosition);
        }

        // Saves of version 2 or older kept manpower in a "LocalManpower" property. Its value is
        // copied into ShipManpowerStock.
        if (serializer.Mode == Serializer.SerializationMode.Read && version <= 2)
        {
            float floatResource = this.GetPropertyValue(new StaticString("LocalManpower"));
            this.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, floatResource);
            this.Refresh(true);
        }
    }
    
    /// <summary>
    /// Like most module queries below, this walks Sections and needs a bound or loaded design.
    /// UnbindShipDesign and Dispose set Sections to null.
    /// </summary>
    public bool CanCollectResources()
    {
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            for (int moduleIndex = 0; moduleIndex < this.Sections[sectionIndex].Modules.Count; moduleIndex++)
            {
                if (this.Sections[sectionIndex].Modules[moduleIndex].Definition != null && this.Sections[sectionIndex].Modules[moduleIndex].Definition is LogisticsModuleDefinition)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns each resource once, in order of first appearance across the logistics modules.
    /// </summary>
    public IEnumerable<StaticString> GetCollectibleResources()
    {
        List<StaticString> result = new List<StaticString>();
        foreach (LogisticsModuleDefinition logisticsModuleDefinition in this.GetLogisticsModuleDefinitions())
        {
            for (int resourceIndex = 0; resourceIndex < logisticsModuleDefinition.CollectibleResources.Length; resourceIndex++)
            {
                StaticString resourceName = logisticsModuleDefinition.CollectibleResources[resourceIndex];
                if (!result.Contains(resourceName))
                {
                    result.Add(resourceName);
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Converts each collectible resource's per-turn amount into empire lifeforce and sums the
    /// results. The conversion's success flag is not checked, so the added value is whatever the
    /// out parameter holds.
    /// </summary>
    public float GetMaximumLifeforcePerTurn(ICostResolutionContext costResolutionContext)
    {
        float result = 0f;
        IEnumerable<StaticString> collectibleResources = this.GetCollectibleResources();
        foreach (StaticString resourceName in collectibleResources)
        {
            float resourceCollected = this.GetResourceCollectedPerTurn(resourceName);
            float lifeforceBonus;
            DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.Resources.EmpireLifeforce, resourceName, resourceCollected, costResolutionContext, out lifeforceBonus);
            result += lifeforceBonus;
        }
        return result;
    }
    
    /// <summary>
    /// True when any logistics module lists the resource.
    /// </summary>
    public bool CanTransferResource(StaticString resourceDefinitionName)
    {
        foreach (LogisticsModuleDefinition logisticsModuleDefinition in this.GetLogisticsModuleDefinitions())
        {
            if (logisticsModuleDefinition.HasResource(resourceDefinitionName))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Lazy iterator. Sections are read as enumeration runs, not when the method is called.
    /// </summary>
    public IEnumerable<Module> GetLogisticsModules()
    {
        int sectionId = 0;
        while (sectionId < this.Sections.Length)
        {
            ShipSection section = this.Sections[sectionId];
            int moduleId = 0;
            while (moduleId < section.Modules.Count)
            {
                Module module = section.Modules[moduleId];
                if (module.Definition != null && module.Definition is LogisticsModuleDefinition)
                {
                    yield return module;
                }
                moduleId++;
            }
            sectionId++;
        }
        yield break;
    }
    
    public IEnumerable<LogisticsModuleDefinition> GetLogisticsModuleDefinitions()
    {
        foreach (Module module in this.GetLogisticsModules())
        {
            // Never null: GetLogisticsModules yields only modules with a
            // LogisticsModuleDefinition.
            yield return module.Definition as LogisticsModuleDefinition;
        }
        yield break;
    }
    
    public bool HasWeaponModulesOfType(WeaponType type)
    {
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            ShipSection section = this.Sections[sectionIndex];
            for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
            {
                Module module = section.Modules[moduleIndex];
                WeaponModuleDefinition weaponModuleDefinition = module.Definition as WeaponModuleDefinition;
                if (weaponModuleDefinition != null && weaponModuleDefinition.Type == type)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public int GetWeaponModulesCountOfType(WeaponType type)
    {
        int result = 0;
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            ShipSection section = this.Sections[sectionIndex];
            for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
            {
                Module module = section.Modules[moduleIndex];
                WeaponModuleDefinition weaponModuleDefinition = module.Definition as WeaponModuleDefinition;
                if (weaponModuleDefinition != null && weaponModuleDefinition.Type == type)
                {
                    result++;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Counts by category value. Unlike the other lookups, it does not skip modules without a
    /// definition.
    /// </summary>
    public int GetModulesCountOfCategory(ModuleCategory category)
    {
        int result = 0;
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            ShipSection section = this.Sections[sectionIndex];
            for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
            {
                Module module = section.Modules[moduleIndex];
                if (module.Category == category)
                {
                    result++;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Returns the first match in section order, then module order, or null when none match.
    /// </summary>
    public Module GetModuleByName(StaticString moduleDefinitionName)
    {
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            ShipSection section = this.Sections[sectionIndex];
            for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
            {
                Module module = section.Modules[moduleIndex];
                if (module.Definition != null && module.Definition.Name == moduleDefinitionName)
                {
                    return module;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Only modules with a definition are matched. GetRemainingChargeTurns and related methods use
    /// this to find the destruction module.
    /// </summary>
    public Module GetModuleByCategoryName(StaticString moduleCategory)
    {
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            ShipSection section = this.Sections[sectionIndex];
            for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
            {
                Module module = section.Modules[moduleIndex];
                if (module.Definition != null && module.CategoryName == moduleCategory)
                {
                    return module;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Builds the property name by appending "TransferredPerTurn" to the resource name, then sums
    /// that property over all logistics modules. It returns 0 early when no module can transfer the
    /// resource.
    /// </summary>
    public float GetResourceCollectedPerTurn(StaticString resourceDefinitionName)
    {
        if (!this.CanTransferResource(resourceDefinitionName))
        {
            return 0f;
        }
        string converted = (string)resourceDefinitionName + "TransferredPerTurn";
        return this.GetTotalModulesPropertyValue(new StaticString(converted));
    }
    
    private float GetTotalModulesPropertyValue(StaticString propertyName)
    {
        float result = 0f;
        IEnumerable<Module> logisticsModules = this.GetLogisticsModules();
        foreach (Module module in logisticsModules)
        {
            result += module.SimulationObject.GetPropertyValue(propertyName);
        }
        return result;
    }
    
    /// <summary>
    /// Reports whether any of the three manpower values differs from the previous call, then stores
    /// the current values. A second call with nothing changed therefore returns false.
    /// </summary>
    public bool CheckForManpowerPropertyChange()
    {
        float maximumShipManpowerRefillRate = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpowerRefillRate);
        float maximumShipManpower = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        float shipManpowerStock = this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
        bool hasChanged = maximumShipManpowerRefillRate != this.lastMaximumShipManpowerRefillRate || maximumShipManpower != this.lastMaximumShipManpower || shipManpowerStock != this.lastShipManpowerStock;
        this.lastMaximumShipManpowerRefillRate = maximumShipManpowerRefillRate;
        this.lastMaximumShipManpower = maximumShipManpower;
        this.lastShipManpowerStock = shipManpowerStock;
        return hasChanged;
    }
    
    protected override void OnRefreshed()
    {
        base.OnRefreshed();
        // Because of the short-circuit, the manpower snapshot is compared and updated only while
        // the ship has an empire. A change tells the defense department to recompute manpower
        // refill.
        if (this.Empire != null && this.CheckForManpowerPropertyChange())
        {
            DepartmentOfDefense agency = this.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(agency);
            agency.ManpowerRefillDirty = true;
        }
    }
    
    /// <summary>
    /// Reads the base class's disposed flag.
    /// </summary>
    public bool Disposed
    {
        get
        {
            return this.disposed;
        }
    }
    
    public GameEntityGUID GUID { get; private set; }
    
    public ShipDesign ShipDesign { get; set; }
    
    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            return this.prerequisiteContext;
        }
    }
    
    public Garrison Garrison { get; private set; }
    
    public NodePosition PreviousNodePosition { get; set; }
    
    public int CommandPoints
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.CommandPoints));
        }
    }
    
    public float GarrisonMoneyUpkeep
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.GarrisonMoneyUpkeep);
        }
    }
    
    /// <summary>
    /// CannotFight is treated as a flag: any value below 1 means the ship can fight.
    /// </summary>
    public bool CanTakePartInBattle
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.CannotFight) < 1f;
        }
    }
    
    public bool CanBeScrapped
    {
        get
        {
            return !base.SimulationObject.Tags.Contains(Ship.CannotBeScrappedTag);
        }
    }
    
    public Encounter Encounter { get; set; }
    
    public bool AlwaysInAFleet
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Ship.AlwaysInAFleetTag);
        }
    }
    
    public bool AlwaysInSameFleet
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Ship.AlwaysInSameFleetTag);
        }
    }
    
    public bool MustBeAlone
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Ship.ShipMustBeAloneTag);
        }
    }
    
    public bool OnlyOneOfRolePerFleet
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Ship.OnlyOneOfRolePerFleetTag);
        }
    }
    
    public bool OnlyOneOfRolePerEncounterGroup
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Ship.OnlyOneOfRolePerEncounterGroupTag);
        }
    }
    
    public float VisualImportanceScore
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.VisualImportanceScore);
        }
    }
    
    public float Movement
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.Movement);
        }
    }
    
    public float MaximumMovement
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
        }
    }
    
    public float SpentMovement
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.SpentMovement);
        }
    }
    
    public float Health
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.Health);
        }
    }
    
    public float MaximumHealth
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
        }
    }
    
    /// <summary>
    /// Adds the docked-fleet bonus when the ship's fleet is in orbit and the fleet empire's
    /// interior department returns a star system for that node. Otherwise only the ship's own
    /// property is used.
    /// </summary>
    public float FlatHealthRegeneration
    {
        get
        {
            float result = this.GetPropertyValue(SimulationProperties.Ship.FlatHealthRegeneration);
            Fleet fleet = this.Garrison as Fleet;
            if (fleet != null && fleet.Position.IsInOrbit)
            {
                DepartmentOfTheInterior agency = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(agency);
                ColonizedStarSystem starSystem = agency.GetStarSystem(fleet.NodePosition, false);
                if (starSystem != null)
                {
                    result += starSystem.DockedFleetsFlatHealthRegeneration;
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// Works like FlatHealthRegeneration, adding the star system's docked-fleet ratio bonus.
    /// </summary>
    public float HealthRegenerationRatio
    {
        get
        {
            float result = this.GetPropertyValue(SimulationProperties.Ship.HealthRegenerationRatio);
            Fleet fleet = this.Garrison as Fleet;
            if (fleet != null && fleet.Position.IsInOrbit)
            {
                DepartmentOfTheInterior agency = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(agency);
                ColonizedStarSystem starSystem = agency.GetStarSystem(fleet.NodePosition, false);
                if (starSystem != null)
                {
                    result += starSystem.DockedFleetsHealthRegenerationRatio;
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// -1 means no preferred flotilla. Both constructors set it, and it is serialized as an
    /// attribute.
    /// </summary>
    public int PreferredFlotillaIndex { get; set; }
    
    public ShipSection[] Sections { get; private set; }
    
    public TransitingPopulation[] PopulationOnBoard { get; private set; }
    
    /// <summary>
    /// This and the following flags return false when there is no simulation object, instead of
    /// reading through a null object.
    /// </summary>
    public bool IsAutomated
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(AutomatedDeliveryFleetActionDefinition.AutomatedShipTag);
        }
    }
    
    public bool IsCivilianShip
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Ship.ReadOnlyShipRoleTypeCivilianTag);
        }
    }
    
    public bool IsSuperColonizer
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Ship.ReadOnlyShipRoleSuperColonizerTag);
        }
    }
    
    public bool IsMercenary
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(TradableShip.MercenaryShipTag);
        }
    }
    
    public bool IsKamikaze
    {
        get
        {
            // Kamikaze and prevents-retreat are float properties treated as flags: 1 or more means
            // true.
            return base.SimulationObject != null && this.GetPropertyValue(SimulationProperties.Ship.ShipIsKamikaze) >= 1f;
        }
    }
    
    public bool PreventsEnemyRetreat
    {
        get
        {
            return base.SimulationObject != null && this.GetPropertyValue(SimulationProperties.Ship.PreventsEnemyRetreat) >= 1f;
        }
    }
    
    /// <summary>
    /// Camouflage belongs to the fleet, so a ship outside a fleet is never camouflaged.
    /// </summary>
    public bool IsCamouflaged
    {
        get
        {
            Fleet fleet = this.Garrison as Fleet;
            return fleet != null && fleet.IsCamouflaged;
        }
    }
    
    public bool IsIndestructible
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Ship.ReadOnlyShipTypeIndestructibleTag);
        }
    }
    
    public bool IsLockedInGarrison
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Ship.ReadOnlyShipStateLockedInGarrisonTag);
        }
    }
    
    public bool IsJuggernaut
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Ship.ShipSizeJuggernaut);
        }
    }
    
    public string UserName { get; set; }
    
    /// <summary>
    /// Defaults to capturable when there is no simulation object. Only the
    /// CannotBeCapturedAfterBattle tag turns it off.
    /// </summary>
    public virtual bool CanBeCapturedAfterEncounter
    {
        get
        {
            return base.SimulationObject == null || !base.SimulationObject.Tags.Contains(Ship.CannotBeCapturedAfterBattleDescriptorName);
        }
    }
    
    /// <summary>
    /// Sums the counts of all populations on board, giving 0 when the array is null.
    /// </summary>
    public int PopulationOnBoardCount
    {
        get
        {
            if (this.PopulationOnBoard == null)
            {
                return 0;
            }
            int result = 0;
            for (int i = 0; i < this.PopulationOnBoard.Length; i++)
            {
                result += this.PopulationOnBoard[i].Count;
            }
            return result;
        }
    }
    
    /// <summary>
    /// -1 stands for no empire.
    /// </summary>
    public int EmpireIndex
    {
        get
        {
            if (this.Empire != null)
            {
                return this.Empire.Index;
            }
            return -1;
        }
    }
    
    public Empire GetEmpire()
    {
        return this.Empire;
    }
    
    /// <summary>
    /// For each non-hidden targeting range, fills the caller's dictionary with penalised offensive
    /// power divided by unpenalised power. A weapon adds its penalised power only to ranges it
    /// lists, but adds full power to every range's denominator. A squadron adds full power to both.
    /// Example: a weapon of power 10 usable at range A with penalty 0.2, plus a squadron of power
    /// 5, gives A = (8+5)/(10+5) ≈ 0.87 and B = 5/15 ≈ 0.33. Ranges with zero total stay 0. A
    /// disposed ship leaves the dictionary untouched.
    /// </summary>
    public void ComputeRangeEfficiencies(Dictionary<StaticString, float> result)
    {
        if (this.disposed)
        {
            return;
        }
        EncounterTargetingRangeDefinition[] allRanges = Databases.GetDatabase<EncounterTargetingRangeDefinition>(false).GetValues();
        this.rangeKeys.Clear();
        result.Clear();
        this.rangeEfficienciesNoPenaltyDictionary.Clear();
        foreach (EncounterTargetingRangeDefinition range in allRanges)
        {
            if (!range.Hidden)
            {
                this.rangeKeys.Add(range.Name);
                result.Add(range.Name, 0f);
                this.rangeEfficienciesNoPenaltyDictionary.Add(range.Name, 0f);
            }
        }
        foreach (ShipSection shipSection in this.Sections)
        {
            foreach (Module module in shipSection.Modules)
            {
                if (module.Definition != null)
                {
                    if (module.Definition is WeaponModuleDefinition)
                    {
                        WeaponModuleDefinition weapon = module.Definition as WeaponModuleDefinition;
                        foreach (StaticString rangeKey in this.rangeKeys)
                        {
                            foreach (WeaponModuleDefinition.AvailableRange moduleAllowedRange in weapon.AvailableRanges)
                            {
                                if (moduleAllowedRange.TargetingRangeDefinition.Name == rangeKey)
                                {
                                    float penalisedPower = (1f - module.GetPropertyValue(moduleAllowedRange.PenaltyPropertyName)) * module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                                    result[moduleAllowedRange.TargetingRangeDefinition.Name] += penalisedPower;
                                    // Stops at the first matching entry, so a range listed twice
                                    // in AvailableRanges is counted once.
                                    break;
                                }
                            }
                            this.rangeEfficienciesNoPenaltyDictionary[rangeKey] += module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                        }
                    }
                    else if (module.Definition is SquadronModuleDefinition)
                    {
                        SquadronModuleDefinition squadron = module.Definition as SquadronModuleDefinition;
                        foreach (StaticString rangeKey2 in this.rangeKeys)
                        {
                            float offensiveMilitaryPower = module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                            result[rangeKey2] += offensiveMilitaryPower;
                            this.rangeEfficienciesNoPenaltyDictionary[rangeKey2] += offensiveMilitaryPower;
                        }
                    }
                }
            }
        }
        // Skipping zero denominators keeps ranges with no offensive power at 0 instead of dividing
        // by zero.
        foreach (StaticString rangeKey3 in this.rangeKeys)
        {
            if (this.rangeEfficienciesNoPenaltyDictionary[rangeKey3] != 0f)
            {
                result[rangeKey3] /= this.rangeEfficienciesNoPenaltyDictionary[rangeKey3];
            }
        }
    }
    
    /// <summary>
    /// The core section is by rule the one at index 0.
    /// </summary>
    public ShipSection GetCoreSection()
    {
        return this.Sections[0];
    }
    
    /// <summary>
    /// Must run after deserialization. Its order matters: resolve the design, load the sections
    /// against its layout, refresh, build the prerequisite context, then UpdateLevel and
    /// UpdateRanks, which need that context.
    /// </summary>
    public virtual void Load()
    {
        this.loaded = true;
        if (this.ShipDesign == null && this.serializeShipDesignGUID.IsValid)
        {
            IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
            ShipDesign shipDesign;
            // A design resolved from the repository counts as a new user, matching the increment
            // done by BindShipDesign.
            if (shipDesignRepositoryService.TryGetValue(this.serializeShipDesignGUID, out shipDesign))
            {
                this.ShipDesign = shipDesign;
                this.ShipDesign.UsageCount++;
            }
            else
            {
                Game.LogError("Could not retrieve ShipDesign #{0}", new object[]
                {
                    this.serializeShipDesignGUID
                });
            }
        }
        if (this.Sections != null)
        {
            // Sections cannot load without a layout, so having sections but no design throws.
            if (this.ShipDesign == null)
            {
                throw new Cyrotor.Diagnostics.Exception("Ship design must be valid.");
            }
            for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
            {
                ShipSection section = this.Sections[sectionIndex];
                section.Load(this.ShipDesign.Layout);
            }
        }
        this.Refresh(false);
        this.BuildPrerequisiteContext();
        this.UpdateLevel();
        this.UpdateRanks();
    }
    
    public virtual void LoadGame(Game game)
    {
        // For saves older than version 5, computes the cost using the ship's empire, or the game's
        // first empire when the ship has none.
        if (this.hasNoIndustryCost)
        {
            this.ComputeIndustryCost(Empire ?? game.Empires[0]);
        }
        if (this.PopulationOnBoard != null)
        {
            for (int i = 0; i < this.PopulationOnBoard.Length; i++)
            {
                this.PopulationOnBoard[i].LoadGame(game);
                // Restores each population's back-reference to this ship, as SetPopulationOnBoard
                // does.
                this.PopulationOnBoard[i].Ship = this;
            }
        }
    }
    
    /// <summary>
    /// Sums only the SystemProduction costs of the design, each adjusted by the empire's production
    /// bonus, and writes the total as the ship's base IndustryCost. An existing non-zero cost is
    /// only warned about and then overwritten.
    /// </summary>
    public void ComputeIndustryCost(Empire empire)
    {
        Game.AssertNotNull(this.ShipDesign);
        if (this.GetPropertyValue(SimulationProperties.Ship.IndustryCost) != 0f)
        {
            Game.LogWarning("{0} already has an IndustryCost", new object[]
            {
                this
            });
        }
        float industryCost = 0f;
        for (int costIndex = 0; costIndex < this.ShipDesign.Costs.Length; costIndex++)
        {
            ICost cost = this.ShipDesign.Costs[costIndex];
            if (cost.ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
            {
                continue;
            }
            industryCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, this.ShipDesign, cost);
        }
        this.SetPropertyBaseValue(SimulationProperties.Ship.IndustryCost, industryCost);
        this.Refresh(false);
    }
    
    /// <summary>
    /// Handles design usage counts through two flags. Binding a new design to an unbound ship adds
    /// one use. Switching designs removes one use from the old design and adds one to the new.
    /// Rebinding the same design leaves the count unchanged, because the unbind does not decrement
    /// and the increment is skipped. The layout-changed event is raised only when an existing
    /// different design is replaced.
    /// </summary>
    public virtual void BindShipDesign(ShipDesign shipDesign, bool refillProbes = true)
    {
        bool designRefresh = this.ShipDesign != null && shipDesign != this.ShipDesign;
        bool increasingUsage = shipDesign != this.ShipDesign;
        if (this.ShipDesign != null)
        {
            this.UnbindShipDesign(increasingUsage);
        }
        this.descriptorsGivenByShipDesign.Clear();
        this.ShipDesign = shipDesign;
        // A design without a ship of its own reads its values from the first ship built from it.
        shipDesign.Ship = shipDesign.Ship ?? this;
        if (increasingUsage)
        {
            this.ShipDesign.UsageCount++;
        }
        foreach (SimulationDescriptor descriptor in this.ShipDesign.GetDescriptorsToApplyOnShip())
        {
            this.descriptorsGivenByShipDesign.Add(descriptor);
            this.AddDescriptor(descriptor, false);
        }
        // The layout's section pattern must exist and be valid before sections can be built from
        // it.
        if (shipDesign.Layout.Definition.SectionPattern == null || !shipDesign.Layout.Definition.SectionPattern.IsPatternValid())
        {
            throw new Cyrotor.Diagnostics.Exception("The section pattern for the layout is not valid");
        }
        // The array is sized from the pattern, and each section is stored at its definition's
        // Index, not in enumeration order.
        this.Sections = new ShipSection[shipDesign.Layout.Definition.SectionPattern.GetSectionsCount()];
        foreach (SectionDefinition sectionDefinition in shipDesign.Layout.Definition.SectionPattern.GetSections())
        {
            ShipSection shipSection = new ShipSection(shipDesign, sectionDefinition);
            base.AddChild(shipSection);
            shipSection.Load(shipDesign.Layout);
            this.Sections[sectionDefinition.Index] = shipSection;
        }
        // For each module, every link from its slot gathers that module plus the modules in the
        // link's other slots. It applies pairwise module effects, then the link's own effect on
        // the whole group.
        if (this.ShipDesign.Layout.Links != null)
        {
            List<Module> tempLinkedModules = new List<Module>();
            for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
            {
                ShipSection section = this.Sections[sectionIndex];
                for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
                {
                    Module module = section.Modules[moduleIndex];
                    foreach (SlotLink link in this.ShipDesign.Layout.GetLinksFromSlot(module.Slot))
                    {
                        tempLinkedModules.Clear();
                        tempLinkedModules.Add(module);
                        for (int slotIndex = 0; slotIndex < link.Slots.Length; slotIndex++)
                        {
                            Slot slot = link.Slots[slotIndex];
                            if (slot == module.Slot)
                            {
                                continue;
                            }
                            // Each slot's section index comes from the link definition's
                            // identification data at the same position as the slot in link.Slots.
                            ShipSection otherSection = this.Sections[link.Definition.SlotsIdentificationData[slotIndex].SectionIndex];
                            IEnumerable<Module> modules = otherSection.GetModulesBySlot(slot);
                            foreach (Module otherModule in modules)
                            {
                                if (otherModule == null)
                                {
                                    continue;
                                }
                                module.CheckAndApplyLinkEffects(otherModule);
                                tempLinkedModules.Add(otherModule);
                            }
                        }
                        link.CheckAndApplyLinkEffects(tempLinkedModules);
                    }
                }
            }
        }
        // Resets properties and then swaps in the design's level-up rule, so the new rule's
        // descriptors are present at the final refresh.
        this.ResetProperties(refillProbes);
        this.SetLevelUpRule(this.ShipDesign.GetLevelUpRule());
        this.Refresh(false);
        if (designRefresh && this.Empire != null)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLayoutChanged(this.Empire, this));
        }
    }
    
    /// <summary>
    /// Resets the existing sections in place for the new design and moves the usage count from the
    /// old design to the new one. Unlike BindShipDesign, it does not rebuild sections or links,
    /// does not change descriptorsGivenByShipDesign or the level-up rule, and does not refill
    /// probes. It needs an already bound design.
    /// </summary>
    public virtual void RetrofitShipDesign(ShipDesign shipDesign)
    {
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            this.Sections[sectionIndex].ResetSection(shipDesign);
        }
        this.ShipDesign.UsageCount--;
        this.ShipDesign = shipDesign;
        this.ShipDesign.UsageCount++;
        this.ResetProperties(false);
        this.Refresh(false);
        if (this.Empire != null)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLayoutChanged(this.Empire, this));
        }
    }
    
    /// <summary>
    /// Reverses BindShipDesign: disposes the sections from last to first, removes the design's
    /// descriptors and level-up rule, and optionally releases one use of the design. It does
    /// nothing when no design is bound.
    /// </summary>
    public virtual void UnbindShipDesign(bool decreaseUsageCount = true)
    {
        if (this.ShipDesign == null)
        {
            return;
        }
        if (this.Sections != null)
        {
            for (int sectionIndex = this.Sections.Length - 1; sectionIndex >= 0; sectionIndex--)
            {
                ShipSection section2 = this.Sections[sectionIndex];
                section2.Dispose();
                this.Sections[sectionIndex] = null;
            }
            this.Sections = null;
        }
        for (int i = 0; i < this.descriptorsGivenByShipDesign.Count; i++)
        {
            this.RemoveDescriptor(this.descriptorsGivenByShipDesign[i]);
        }
        this.SetLevelUpRule(null);
        this.Refresh(false);
        if (decreaseUsageCount)
        {
            this.ShipDesign.UsageCount--;
        }
        this.ShipDesign = null;
    }
    
    public virtual void SetGarrison(Garrison garrison)
    {
        this.Garrison = garrison;
        // Only the first fleet assignment records a previous position. Later garrison changes
        // leave the recorded position as it is.
        if (this.PreviousNodePosition == NodePosition.Invalid)
        {
            Fleet fleet = garrison as Fleet;
            if (fleet != null)
            {
                this.PreviousNodePosition = fleet.NodePosition;
            }
        }
    }
    
    /// <summary>
    /// Refreshes first so the maximum values are current. Probe stocks are set to their maxima, or,
    /// without refill, to the smaller of the maximum and the current stock: with a maximum of 3, a
    /// stock of 5 becomes 3 and a stock of 1 stays 1. Shields are filled, and the destruction
    /// charge restarts at the current turn when an end-turn service exists.
    /// </summary>
    public virtual void ResetProperties(bool refillProbes = true)
    {
        this.Refresh(true);
        for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
        {
            this.Sections[sectionIndex].ResetSealedProperties();
        }
        float newShipProbeStock = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
        float newShipMiningProbeStock = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipMiningProbeStock);
        float newShipDetectionProbeStock = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipDetectionProbeStock);
        if (!refillProbes)
        {
            newShipProbeStock = Math.Min(newShipProbeStock, this.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock));
            newShipMiningProbeStock = Math.Min(newShipMiningProbeStock, this.GetPropertyValue(SimulationProperties.Ship.ShipMiningProbeStock));
            newShipDetectionProbeStock = Math.Min(newShipDetectionProbeStock, this.GetPropertyValue(SimulationProperties.Ship.ShipDetectionProbeStock));
        }
        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipProbeStock, newShipProbeStock);
        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipMiningProbeStock, newShipMiningProbeStock);
        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipDetectionProbeStock, newShipDetectionProbeStock);
        this.ResetShield();
        var endTurnService = Services.GetService<IEndTurnService>();
        if (endTurnService != null)
        {
            RefreshDestructionCharge(endTurnService.Turn);
        }
        this.Refresh(true);
    }
    
    /// <summary>
    /// Stores the array as given and points every population back at this ship.
    /// </summary>
    public void SetPopulationOnBoard(TransitingPopulation[] populations)
    {
        this.PopulationOnBoard = populations;
        if (populations != null)
        {
            for (int i = 0; i < populations.Length; i++)
            {
                populations[i].Ship = this;
            }
        }
    }
    
    /// <summary>
    /// Moves as much manpower as the empire can spare, up to what the ship is missing. Example:
    /// maximum 100, stock 40 and empire stock 30 transfer 30, leaving the ship at 70. The amount is
    /// passed negated so the empire's stock is debited.
    /// </summary>
    public void RefillManpower()
    {
        if (this.Empire == null)
        {
            Game.LogError("Cannot refill manpower without an empire", new object[0]);
            return;
        }
        DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        float empireManpowerStock = this.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float shipManpowerMax = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        float shipManpowerStock = this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
        float transferAmount = Math.Min(shipManpowerMax - shipManpowerStock, empireManpowerStock);
        if (!agency.TryTransferResources(this.Empire, DepartmentOfTheTreasury.Resources.EmpireManpower, -transferAmount))
        {
            Game.LogError("Could not transfer {0} manpower on {1}", new object[]
            {
                -transferAmount,
                this.Empire
            });
        }
        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, shipManpowerStock + transferAmount);
    }
    
    /// <summary>
    /// Adds flat regeneration plus a ratio of maximum health, then caps at full health. Example:
    /// 150 of 200 with flat 10 and ratio 0.05 gives 170, so SetHealth receives 0.85. A ship already
    /// at or above maximum is left unchanged.
    /// </summary>
    public virtual void AutoRepair()
    {
        float health = this.Health;
        float maximumHealth = this.MaximumHealth;
        if (health >= maximumHealth)
        {
            return;
        }
        health += this.FlatHealthRegeneration;
        health += this.HealthRegenerationRatio * maximumHealth;
        float healthRatio = Math.Min(health / maximumHealth, 1f);
        this.SetHealth(healthRatio);
    }
    
    /// <summary>
    /// Takes a ratio of maximum health, not an absolute value, and applies it to every section
    /// before refreshing.
    /// </summary>
    public virtual void SetHealth(float healthRatio)
    {
        for (int sectionIdx = 0; sectionIdx < this.Sections.Length; sectionIdx++)
        {
            ShipSection shipSection = this.Sections[sectionIdx];
            shipSection.ResetHealth(healthRatio);
        }
        this.Refresh(false);
    }
    
    /// <summary>
    /// Lazily yields the system descriptors of every system-support module, in section and module
    /// order.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetOrbitEffects()
    {
        int sectionId = 0;
        while (sectionId < this.Sections.Length)
        {
            ShipSection section = this.Sections[sectionId];
            int moduleId = 0;
            while (moduleId < section.Modules.Count)
            {
                SystemSupportModuleDefinition moduleDefinition = section.Modules[moduleId].Definition as SystemSupportModuleDefinition;
                if (moduleDefinition != null)
                {
                    int i = 0;
                    while (i < moduleDefinition.SystemDescriptors.Length)
                    {
                        yield return moduleDefinition.SystemDescriptors[i];
                        i++;
                    }
                }
                moduleId++;
            }
            sectionId++;
        }
        yield break;
    }
    
    public override string ToString()
    {
        return base.ToString() + "#" + this.GUID;
    }
    
    /// <summary>
    /// Creates the context when none is passed. It registers the GUID, the simulation object, the
    /// ship faction descriptor name with its "ShipFaction" prefix removed, and the design's custom
    /// skin name, or an empty string when no design is bound.
    /// </summary>
    public bool AddMappingInfo(ref InterpreterContext context, Empire empire = null)
    {
        if (context == null)
        {
            context = new InterpreterContext();
        }
        context.Register("GUID", this.GUID);
        context.Register("Ship", base.SimulationObject);
        string className = (string)this.GetDescriptorNameFromType("ShipFaction");
        string prefix = "ShipFaction";
        View.Assert(className.StartsWith(prefix));
        string shortAffinityMapping = className.Substring(prefix.Length);
        context.Register("ShortAffinityMapping", shortAffinityMapping);
        if (this.ShipDesign != null)
        {
            context.Register("SpecialType", this.ShipDesign.CustomSkinName);
        }
        else
        {
            context.Register("SpecialType", string.Empty);
        }
        return true;
    }
    
    /// <summary>
    /// Refreshes sections after the ship itself. Sections may be null before binding or after
    /// unbinding, and single entries are null-checked as well.
    /// </summary>
    public override void Refresh(bool silent = false)
    {
        base.Refresh(silent);
        if (this.Sections != null)
        {
            for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
            {
                if (this.Sections[sectionIndex] != null)
                {
                    this.Sections[sectionIndex].Refresh(silent);
                }
            }
        }
    }
    
    /// <summary>
    /// Runs only once. Releases the design's usage count and disposes every section and population
    /// on board, clearing the references.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            this.Garrison = null;
            if (this.ShipDesign != null)
            {
                this.ShipDesign.UsageCount--;
                this.ShipDesign = null;
            }
            this.descriptorsGivenByShipDesign.Clear();
            if (this.Sections != null)
            {
                for (int i = 0; i < this.Sections.Length; i++)
                {
                    this.Sections[i].Dispose();
                    this.Sections[i] = null;
                }
                this.Sections = null;
            }
            if (this.PopulationOnBoard != null)
            {
                for (int i = 0; i < this.PopulationOnBoard.Length; i++)
                {
                    this.PopulationOnBoard[i].Dispose();
                    this.PopulationOnBoard[i] = null;
                }
                this.PopulationOnBoard = null;
            }
            if (this.prerequisiteContext != null && this.prerequisiteContext.InterpreterContext != null)
            {
                this.prerequisiteContext.InterpreterContext.Clear();
            }
        }
    }
    
    /// <summary>
    /// Adds the generic ship descriptor from the database. If the descriptor is missing, it logs an
    /// error and continues without it, then refreshes silently.
    /// </summary>
    protected virtual void BuildSimulationObject()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor descriptor = null;
        if (database.TryGetValue(Ship.shipGenericSimulationClass, out descriptor))
        {
            base.SimulationObject.AddDescriptor(descriptor);
        }
        else
        {
            Diagnostics.LogError(Diagnostics.Flags.Database, "The descriptor '{0}' cannot be found in the database", new object[]
            {
                Ship.shipGenericSimulationClass,
            });
        }
        this.Refresh(true);
    }
    
    /// <summary>
    /// Registers the ship's simulation object under the interpreter's context name, so rank
    /// prerequisites can be evaluated against this ship.
    /// </summary>
    private void BuildPrerequisiteContext()
    {
        this.prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, base.SimulationObject);
    }
    
    /// <summary>
    /// Detaches a section from the simulation hierarchy. A null section is ignored, and the refresh
    /// can be skipped when several changes are batched.
    /// </summary>
    private void RemoveSection(ShipSection section, bool refresh = true)
    {
        if (section == null)
        {
            return;
        }
        base.RemoveChild(section);
        if (refresh)
        {
            this.Refresh(false);
        }
    }
    
    /// <summary>
    /// Sets the shield's base value to its current maximum.
    /// </summary>
    private void ResetShield()
    {
        this.SetPropertyBaseValue(SimulationProperties.Ship.Shield, this.GetPropertyValue(SimulationProperties.Ship.MaximumShield));
    }
    
    /// <summary>
    /// True when the ship has a design, an empire and a garrison, and the empire's latest design of
    /// the same model exists and passes the retrofit check.
    /// </summary>
    private bool IsRetrofitable()
    {
        if (this.ShipDesign == null || this.Empire == null || this.Garrison == null)
        {
            return false;
        }
        ShipDesign latestShipDesignOfModel = this.Empire.GetAgency<DepartmentOfDefense>().GetLatestShipDesignOfModel(this.ShipDesign.Model);
        List<RetrofitCost> retrofitCosts;
        return latestShipDesignOfModel != null && DepartmentOfDefense.CanRetrofitShip(this.Empire, this, latestShipDesignOfModel, out retrofitCosts, null);
    }
    
    /// <summary>
    /// Needs an empire and a garrison. The repair cost ratio produced by the check is discarded.
    /// </summary>
    private bool IsRepairable()
    {
        if (this.Empire == null || this.Garrison == null)
        {
            return false;
        }
        float repairCostRatio;
        return DepartmentOfDefense.CanRepairShip(this.Empire, this, out repairCostRatio, null);
    }
}
