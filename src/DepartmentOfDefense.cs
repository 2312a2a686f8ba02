/*
 * Manages an empire's military: fleets, probes, obliterator projectiles, hangars, ship designs,
 * battle actions granted by laws, and ground-troop manpower settings. Battle actions live in a
 * list with no duplicates. It is fed by the senate's active-law change handler and rebuilt by name
 * from the database when a save is read. Troop stats, weights, costs and unlock flags are read
 * from empire simulation properties through formatted property names; custom weights are written
 * back, followed by one empire refresh and a RepartitionUpdated event. Serialization is versioned,
 * so elements added later are read only when the saved version reaches their threshold, and loaded
 * fleets, probes and hangars are then attached to the empire as children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

#pragma warning disable

// Each OrderProcessor attribute pairs an order type with a name string. SerializationVersion(7)
// matches the highest threshold tested in SerializeElements, where version 7 adds the fleet base
// zone effect names.
[OrderProcessor(typeof (OrderBindPlayToDeckSlot), "BindPlayToDeckSlot")]
[OrderProcessor(typeof (OrderBlockManpowerEmptyEvents), "BlockManpowerEmptyEvents")]
[OrderProcessor(typeof (OrderCreateAndApplyShipDesign), "CreateAndApplyShipDesign")]
[OrderProcessor(typeof (OrderCreateFleet), "CreateFleet")]
[OrderProcessor(typeof (OrderCreateFleetsFromGarrison), "CreateFleetsFromGarrison")]
[OrderProcessor(typeof (OrderCreateFleetFromHero), "CreateFleetFromHero")]
[OrderProcessor(typeof (OrderCreateFleetFromShipDesignName), "CreateFleetFromShipDesignName")]
[OrderProcessor(typeof (OrderCreateShip), "CreateShip")]
[OrderProcessor(typeof (OrderCreateShipDesign), "CreateShipDesign")]
[OrderProcessor(typeof (OrderDeleteShipDesign), "DeleteShipDesign")]
[OrderProcessor(typeof (OrderDisbandShips), "DisbandShips")]
[OrderProcessor(typeof (OrderFinishDockingFleet), "FinishDockingFleet")]
[OrderProcessor(typeof (OrderManageManpower), "ManageManpower")]
[OrderProcessor(typeof (OrderMergeFleets), "MergeFleets")]
[OrderProcessor(typeof (OrderRenameFleet), "RenameFleet")]
[OrderProcessor(typeof (OrderRenameShip), "RenameShip")]
[OrderProcessor(typeof (OrderRepairShips), "RepairShips")]
[OrderProcessor(typeof (OrderRetrofitMinorFleet), "RetrofitMinorFleet")]
[OrderProcessor(typeof (OrderRetrofitShips), "RetrofitShips")]
[OrderProcessor(typeof (OrderScrapShips), "ScrapShips")]
[OrderProcessor(typeof (OrderSelectGroundBattleOutcome), "SelectGroundBattleOutcome")]
[OrderProcessor(typeof (OrderSendAutomatedShip), "SendAutomatedShip")]
[OrderProcessor(typeof (OrderTransferShips), "TransferShips")]
[OrderProcessor(typeof (OrderUnbindPlayFromDeckSlot), "UnbindPlayFromDeckSlot")]
[OrderProcessor(typeof (OrderUnlockShipDesign), "UnlockShipDesign")]
[OrderProcessor(typeof (OrderUpdatePlayDeck), "UpdatePlayDeck")]
[OrderProcessor(typeof (OrderUpgradeStartingShips), "UpgradeStartingShips")]
[OrderProcessor(typeof (OrderWreckMothership), "WreckMothership")]
[SerializationVersion(7)]
public partial class DepartmentOfDefense : Agency, IBattleActionProvider,
    IGameStateUpdatable<GameClientState_Turn_Finished>,
    IGameStateUpdatable<GameClientState_Turn_Main>
{
    private List<ManpowerRefillableEntity> entitiesWithManpower = new List<ManpowerRefillableEntity>();

    // Ordered list of granted battle actions. AddBattleAction keeps it free of duplicates, but the
    // read path in SerializeElements appends without that check.
    private List<BattleActionDefinition> battleActions = new List<BattleActionDefinition>();
    // Scratch list used only while serializing. On write it is filled from availableShipDesigns;
    // on read it receives the saved GUIDs, and availableShipDesigns is not rebuilt from them here.
    private List<GameEntityGUID> availableShipDesignsGuids;
    private List<GameEntityGUID> outdatedShipDesignsGuids;

    // One slot per troop type, indexed by the troop type's integer value. Each slot is filled
    // lazily by ComputeWeightUnitaryManpowerCost with the tokenized cost formula, so any troop
    // type value must lie between 0 and TroopTypeCount - 1.
    private object[][] costFormulasByTroopType = new object[GroundBattle.TroopTypeCount][];

    // Consumed by ClientUpdate, which clears it and then calls RefreshManpowerRefill. Setting it
    // several times between two client updates therefore causes a single refresh.
    public bool ManpowerRefillDirty;
    public bool BlockManpowerEmptyEvents;
    // Persisted only in saves of version 2 or later; older saves leave it at its default of false.
    private bool lowManpowerNotified;

    // Cache filled on first access of ManpowerUpgradesDatabase; do not read this field directly,
    // because it may still be null.
    private IDatabase<ManpowerUpgradeDefinition> manpowerUpgradeDatabase;

    private EncounterPlayDeckController playDeckController;

    private int playSelectionsCountOverall;

    private Cyrotor.WeakReference<IShipDesignRepositoryService> shipDesignRepositoryService;

    private ReadOnlyCollection<Fleet> cachedFleets;
    private ReadOnlyCollection<Probe> cachedProbes;
    private ReadOnlyCollection<ObliteratorProjectile> cachedObliteratorProjectiles;

    private DepartmentOfIndustry departmentOfIndustry;
    private DepartmentOfScience departmentOfScience;
    private DepartmentOfTheInterior departmentOfTheInterior;
    private Senate senate;

    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepositoryService;
    private Cyrotor.WeakReference<IMinigamesManagementService> minigamesManagementService;
    private IVisibilityService visibilityService;

    private FleetNameGenerator fleetNameGenerator;

    // Saved under the element key "CanEditShips", not under this field's name; the key must stay
    // the same for existing saves to load.
    private bool privateMilitaryScreenGameplayUnlocked;
    // Saves older than version 4 force this to true in SerializeAttributes.
    private bool startingShipsUpgraded;
    private bool hasHandledStartingInvisibleFleets;

    // Context for evaluating play deck costs, kept separate from interpreterContext so the two
    // evaluations never share registered variables.
    private InterpreterContext playDeckCostInterpreterContext = new InterpreterContext();
    private Dictionary<StaticString, int> playSelectionsCount = new Dictionary<StaticString, int>();
    // Per-empire play selection counters keyed by empire index, persisted as
    // "PlaySelectionsCountByEmpire".
    private Dictionary<int, List<PlaySelectionCounter>> playSelectionsCountByEmpireIndex = new Dictionary<int, List<PlaySelectionCounter>>();
    private List<ShipDesign> availableShipDesigns = new List<ShipDesign>();
    private List<ShipDesign> outdatedShipDesigns = new List<ShipDesign>();
    private List<ZoneEffectDefinition> fleetBaseZoneEffects = new List<ZoneEffectDefinition>();
    private List<Fleet> fleets = new List<Fleet>();
    private List<Probe> probes = new List<Probe>();
    private List<ObliteratorProjectile> obliteratorProjectiles = new List<ObliteratorProjectile>();
    private Dictionary<GameEntityGUID, Hangar> hangarsByGameEntityGUID = new Dictionary<GameEntityGUID, Hangar>();
    private List<ShipConditionalConstructionEffectDefinition> shipBonusEffectDefinitions = new List<ShipConditionalConstructionEffectDefinition>();
    // Shared by every ComputeWeightUnitaryManpowerCost call. Each call clears it before
    // registering the empire, so a result depends only on the empire registered in that call.
    private InterpreterContext interpreterContext = new InterpreterContext();
    private List<GameEntityGUID> autoUpgradedUnlockableShipDesigns = new List<GameEntityGUID>();
    private List<DamageReport> damageReports = new List<DamageReport>();
    // Maps a GUID to an outcome name; persisted only from save version 6 onward.
    private Dictionary<GameEntityGUID, StaticString> pendingGroundBattleOutcomes = new Dictionary<GameEntityGUID, StaticString>();
    private List<GameEntityGUID> pendingInvisibleFleetSpawns = new List<GameEntityGUID>();
    private List<GameEntityGUID> fleetsWaitingToBeDocked = new List<GameEntityGUID>();

    public DepartmentOfDefense(Empire empire) : base(empire)
    {
    }

    // Iterates by index instead of foreach, so adding or removing actions while a caller is
    // enumerating does not throw. The caller sees the list as it stands when each index is
    // reached.
    public System.Collections.Generic.IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        for (int index = 0; index < battleActions.Count; index++)
        {
            yield return battleActions[index];
        }
    }

    // Resolves the name through the battle action database. An unknown name, or a missing
    // database, is ignored silently.
    public void AddBattleAction(StaticString battleActionName)
    {
        var battleActionsDatabase = Databases.GetDatabase<BattleActionDefinition>();
        if (battleActionsDatabase != null)
        {
            BattleActionDefinition battleActionDefinition = null;
            if (battleActionsDatabase.TryGetValue(battleActionName, out battleActionDefinition))
            {
                AddBattleAction(battleActionDefinition);
            }
        }
    }

    public void AddBattleAction(BattleActionDefinition battleActionDefinition)
    {
        // Keeps each definition at most once. Two laws granting the same action add it only once,
        // and it stays until both laws are removed.
        if (!battleActions.Contains(battleActionDefinition))
        {
            battleActions.Add(battleActionDefinition);
        }
    }

    // Removes only the first matching entry and does nothing if the action is absent. Because
    // AddBattleAction keeps entries unique, that removes the action completely.
    public void RemoveBattleAction(BattleActionDefinition battleActionDefinition)
    {
        battleActions.Remove(battleActionDefinition);
    }

    // Drops every action at once, whichever law granted it.
    private void ReleaseBattleActions()
    {
        battleActions.Clear();
    }

    // Only elements that are ActiveLaw instances are handled; other elements, and actions other
    // than Add or Remove (such as Refresh), change nothing.
    private void Senate_OnActiveLawCollectionChanged(object sender, CollectionChangeEventArgs collectionChangeEventArgs)
    {
        var activeLaw = collectionChangeEventArgs.Element as ActiveLaw;
        if (activeLaw == null) return;
        if (collectionChangeEventArgs.Action == CollectionChangeAction.Add)
        {
            foreach (var battleActionDefinition in activeLaw.LawDefinition.GetBattleActions())
            {
                AddBattleAction(battleActionDefinition);
            }
        }
        else if (collectionChangeEventArgs.Action == CollectionChangeAction.Remove)
        {
            foreach (var battleActionDefinition in activeLaw.LawDefinition.GetBattleActions())
            {
                // The removed law has left ActiveLaws; another law may still grant the action.
                if (!this.senate.ActiveLaws.Exists(law => System.Linq.Enumerable.Contains(law.LawDefinition.GetBattleActions(), battleActionDefinition)))
                {
                    RemoveBattleAction(battleActionDefinition);
                }
            }
        }
    }

    // Writes one line per fleet, then one per probe. The format arguments are out of order: {6} is
    // the influencing system's GUID, or "NULL". Coordinates use the "R" round-trip format, so two
    // dumps of equal floats print identical text.
    public override void DumpAsText(StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);
        for (int index = 0; index < fleets.Count; index++)
        {
            var fleet = fleets[index];
            content.AppendFormat("{0}[Fleet#{1}] {2} (from System#{6}) @Node#{3} @({4},{5})\r\n",
                indent,
                fleet.GUID,
                fleet.InfluenceState,
                fleet.NodePosition.IsValid ? fleet.NodePosition.NodeIndex.ToString() : "INVALID_NODE_POSITION",
                fleet.GalaxyPosition.X.ToString("R"),
                fleet.GalaxyPosition.Y.ToString("R"),
                fleet.SystemWhichInfluences != null ? fleet.SystemWhichInfluences.GUID.ToString() : "NULL");
        }

        for (int index = 0; index < probes.Count; index++)
        {
            var probe = probes[index];
            content.AppendFormat("{0}[Probe#{1}] {4} turns remaining @({2},{3})\r\n",
                indent,
                probe.GUID,
                probe.GalaxyPosition.X.ToString("R"),
                probe.GalaxyPosition.Y.ToString("R"),
                probe.RemainingLifetime);
        }
    }

    // Produces a binary snapshot: the base agency's bytes, then each fleet, then each probe, with
    // no counts or separators between the groups.
    public override byte[] DumpAsBytes()
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            // BinaryWriter.Write(byte[]) writes the raw bytes without a length prefix, so the base
            // dump's length is not recorded in the output.
            writer.Write(base.DumpAsBytes());
            for (int index = 0; index < fleets.Count; index++)
            {
                var fleet = fleets[index];
                writer.Write((ulong) fleet.GUID);
                writer.Write((int) fleet.InfluenceState);
                // An invalid node position writes 0 as a short, the same value a valid node at
                // index 0 would write.
                writer.Write(fleet.NodePosition.IsValid ? fleet.NodePosition.NodeIndex : (short) 0);
                writer.Write(fleet.GalaxyPosition.X);
                writer.Write(fleet.GalaxyPosition.Y);
                // A fleet with no influencing system writes GUID 0.
                writer.Write((ulong) (fleet.SystemWhichInfluences != null ? fleet.SystemWhichInfluences.GUID : (GameEntityGUID) 0ul));
            }

            for (int index = 0; index < probes.Count; index++)
            {
                var probe = probes[index];
                writer.Write((ulong) probe.GUID);
                writer.Write(probe.GalaxyPosition.X);
                writer.Write(probe.GalaxyPosition.Y);
                writer.Write(probe.RemainingLifetime);
            }
        }

        // Disposing the writer has already closed the stream, but MemoryStream.ToArray still
        // returns the contents of a closed stream.
        byte[] bytes = stream.ToArray();
        stream.Close();
        return bytes;
    }

    // One method handles both directions: each SerializeAttribute call returns the loaded value on
    // read, or the value passed in on write, and the result is assigned back.
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            // Saves of version 0 skip this attribute and keep the current value.
            LastSelectedEncounterShipDistributionMethod = serializer.SerializeAttribute<EncounterGroupSetup.ShipsDistributionMethod>("LastSelectedEncounterShipDistributionMethod", LastSelectedEncounterShipDistributionMethod);
        }

        if (version >= 4)
        {
            startingShipsUpgraded = serializer.SerializeAttribute<bool>("StartingShipsUpgraded", startingShipsUpgraded);
        }
        else
        {
            // Saves from before version 4 count as having their starting ships already upgraded.
            startingShipsUpgraded = true;
        }

        // Read and written with no version guard, so it is expected in saves of every version.
        hasHandledStartingInvisibleFleets = serializer.SerializeAttribute<bool>("HasHandledStartingInvisibleFleets", hasHandledStartingInvisibleFleets);
    }

    // Same read/write pattern as SerializeAttributes. Elements with a version guard are read only
    // when the save's version reaches their threshold.
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        fleetNameGenerator = serializer.SerializeElement<FleetNameGenerator>("FleetNameGenerator", fleetNameGenerator);
        fleets = serializer.SerializeElement<Fleet>("Fleets", fleets, "Fleet");
        probes = serializer.SerializeElement<Probe>("Probes", probes, "Probe");
        hangarsByGameEntityGUID = serializer.SerializeElement<GameEntityGUID, Hangar>("Hangars", hangarsByGameEntityGUID);

        // On write, the designs are reduced to their GUIDs. On read, the next line replaces this
        // list with the loaded GUIDs.
        availableShipDesignsGuids = availableShipDesigns.ConvertAll<GameEntityGUID>(match => match.GUID);
        availableShipDesignsGuids = serializer.SerializeElement<GameEntityGUID>("AvailableShipDesigns", availableShipDesignsGuids, "GUID");
        outdatedShipDesignsGuids = outdatedShipDesigns.ConvertAll<GameEntityGUID>(match => match.GUID);
        outdatedShipDesignsGuids = serializer.SerializeElement<GameEntityGUID>("OutdatedShipDesigns", outdatedShipDesignsGuids, "GUID");

        // Cleared first so names left from an earlier pass are neither written again nor resolved
        // again on read.
        battleActionsSerializationList.Clear();
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            for (int index = 0; index < battleActions.Count; index++)
            {
                battleActionsSerializationList.Add(battleActions[index].Name);
            }
        }

        battleActionsSerializationList = serializer.SerializeElement<StaticString>("BattleActions", battleActionsSerializationList, "BattleAction");
        // Loaded names are looked up in the database, and names it doesn't know are dropped
        // without logging. Found definitions are appended to whatever battleActions already holds,
        // without the duplicate check that AddBattleAction applies.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            var battleActionsDatabase = Databases.GetDatabase<BattleActionDefinition>();
            BattleActionDefinition battleActionDefinition = null;
            for (int index = 0; index < battleActionsSerializationList.Count; index++)
            {
                StaticString battleActionName = battleActionsSerializationList[index];
                if (battleActionsDatabase != null && battleActionsDatabase.TryGetValue(battleActionName, out battleActionDefinition))
                {
                    battleActions.Add(battleActionDefinition);
                }
            }
        }

        privateMilitaryScreenGameplayUnlocked = serializer.SerializeElement<bool>("CanEditShips", privateMilitaryScreenGameplayUnlocked);
        playSelectionsCount = serializer.SerializeElement<StaticString, int>("PlaySelectionsCount", playSelectionsCount);
        playSelectionsCountOverall = serializer.SerializeElement<int>("PlaySelectionCountOverall", playSelectionsCountOverall);
        playSelectionsCountByEmpireIndex = serializer.SerializeElement<int, List<PlaySelectionCounter>>("PlaySelectionsCountByEmpire", playSelectionsCountByEmpireIndex);
        playDeckController = serializer.SerializeElement<EncounterPlayDeckController>("PlayDeckController", playDeckController);

        // Each guard below reads the element only from the version that introduced it; older saves
        // keep the field's initial value.
        uint version = versionProvider.GetVersionNumber();
        if (version >= 2)
        {
            lowManpowerNotified = serializer.SerializeElement<bool>("LowManpowerNotified", lowManpowerNotified);
        }

        if (version >= 3)
        {
            autoUpgradedUnlockableShipDesigns = serializer.SerializeElement<GameEntityGUID>("AutoUpgradedUnlockableShipDesigns", autoUpgradedUnlockableShipDesigns);
        }

        // Makes each loaded fleet, probe and hangar a child of the empire. This runs before the
        // version 5 projectiles are read, so those are not attached here.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            for (int index = 0; index < Fleets.Count; index++)
            {
                Empire.AddChild(Fleets[index]);
            }

            for (int index = 0; index < Probes.Count; index++)
            {
                Empire.AddChild(Probes[index]);
            }

            foreach (var pair in HangarsByGameEntityGUID)
            {
                Empire.AddChild(pair.Value);
            }
        }

        if (version >= 5)
        {
            obliteratorProjectiles = serializer.SerializeElement<ObliteratorProjectile>("ObliteratorProjectiles", obliteratorProjectiles);
        }

        if (version >= 6)
        {
            pendingGroundBattleOutcomes = serializer.SerializeElement<GameEntityGUID, StaticString>("PendingGroundBattleOutcomes", pendingGroundBattleOutcomes);
        }

        if (version >= 7)
        {
            // Zone effects are stored by name and resolved against the database when a save is
            // read.
            var zoneEffectNames = new List<StaticString>();
            if (serializer.Mode == Serializer.SerializationMode.Write)
            {
                for (int index = 0; index < fleetBaseZoneEffects.Count; index++)
                {
                    zoneEffectNames.Add(fleetBaseZoneEffects[index].Name);
                }
            }

            zoneEffectNames = serializer.SerializeElement<StaticString>("FleetBaseZoneEffectNames", zoneEffectNames);
            if (serializer.Mode == Serializer.SerializationMode.Read)
            {
                var zoneEffectsDatabase = Databases.GetDatabase<ZoneEffectDefinition>();
                Game.AssertNotNull(zoneEffectsDatabase);
                for (int index = 0; index < zoneEffectNames.Count; index++)
                {
                    ZoneEffectDefinition zoneEffectDefinition;
                    if (zoneEffectsDatabase.TryGetValue(zoneEffectNames[index], out zoneEffectDefinition))
                    {
                        fleetBaseZoneEffects.Add(zoneEffectDefinition);
                    }
                    else
                    {
                        // A name missing from the database is logged and skipped, so loading
                        // continues with fewer base zone effects.
                        Game.LogError("[Serialization] could not find ZoneEffectDefinition {0} in the database", zoneEffectNames[index]);
                    }
                }
            }
        }
    }

    // Raised by DistributeManpowerCreation after the new weights are written and the empire has
    // been refreshed.
    public event System.Action RepartitionUpdated;

    // Looks up the database once and caches it. The assert only reports a null lookup; if the
    // lookup fails, later calls look it up again.
    public IDatabase<ManpowerUpgradeDefinition> ManpowerUpgradesDatabase
    {
        get
        {
            if (manpowerUpgradeDatabase == null)
            {
                manpowerUpgradeDatabase = Databases.GetDatabase<ManpowerUpgradeDefinition>();
                Game.AssertNotNull(manpowerUpgradeDatabase);
            }
            return manpowerUpgradeDatabase;
        }
    }

    // Calls GetValues on every access; a loop that reads this property each iteration fetches the
    // array each time.
    public ManpowerUpgradeDefinition[] ManpowerUpgrades
    {
        get { return ManpowerUpgradesDatabase.GetValues(); }
    }

    // The property name comes from inserting the troop type's enum name into a format string; the
    // same pattern is used by the troop getters below.
    public float GetTroopWeight(GroundBattleTroopType troopType)
    {
        return
            Empire.GetPropertyValue(
                string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, troopType.ToString()));
    }

    public float GetTroopTotalWeight()
    {
        return Empire.GetPropertyValue(SimulationProperties.Empire.TroopTypeManpowerTotalWeight);
    }

    public float GetTroopCustomWeight(GroundBattleTroopType troopType)
    {
        return
            Empire.GetPropertyValue(
                string.Format(SimulationProperties.Empire.TroopTypeManpowerCustomWeight, troopType.ToString()));
    }

    // Min and max come from two separate properties; nothing here checks that min is at most max.
    public void GetTroopDamage(GroundBattleTroopType troopType, out float min, out float max)
    {
        min =
            Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMinDamages,
                troopType.ToString()));
        max =
            Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxDamages,
                troopType.ToString()));
    }

    public float GetTroopHealth(GroundBattleTroopType troopType)
    {
        return
            Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxHealth,
                troopType.ToString()));
    }

    public float GetTroopCost(GroundBattleTroopType troopType)
    {
        return
            Empire.GetPropertyValue(
                string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, troopType.ToString()));
    }

    // A troop type counts as unlocked when its property value is above 0. Only when it is locked
    // and a list is given is the list cleared and one MustHaveTechnology entry added, e.g. a troop
    // type named Foo gives "TechnologyFooUnlock". An unlocked troop type leaves the list
    // untouched.
    public bool HasUnlockedTroopType(GroundBattleTroopType troopType, List<FailureInfo> failureInfos = null)
    {
        var unlocked = Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeUnlocked, troopType.ToString())) > 0;
        if (!unlocked && failureInfos != null)
        {
            var troopTypeString = "Technology" + troopType + "Unlock";
            var failureInfo = new FailureInfo(FailureFlags.MustHaveTechnology, troopTypeString);
            failureInfos.Clear();
            failureInfos.Add(failureInfo);
        }

        return unlocked;
    }

    // The formula is fetched from the runtime registry and tokenized into reverse Polish notation
    // only on the first call per troop type. Later calls reuse the tokens and evaluate them
    // against the empire's simulation object, registered under EmpireVarName.
    public float ComputeWeightUnitaryManpowerCost(GroundBattleTroopType troopType)
    {
        int index = (int) troopType;
        if (costFormulasByTroopType[index] == null)
        {
            string propertyPath = string.Format(CostFormulaPath, troopType.ToString());
            string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(propertyPath);
            // An empty formula only triggers an assert; tokenizing and executing still go ahead
            // with that value.
            Game.Assert(!string.IsNullOrEmpty(formula), "No formula available for {0}", troopType);
            costFormulasByTroopType[index] = Interpreter.TokenizeToReversePolishNotation(formula);
        }

        interpreterContext.Clear();
        interpreterContext.Register(EmpireVarName, empire.SimulationObject);
        return (float) Interpreter.Execute(costFormulasByTroopType[index], interpreterContext);
    }

    // Each delta is added to the troop type's current custom weight. For example, a weight of 2
    // with a delta of -0.5 becomes a base value of 1.5. The empire is refreshed once after all
    // writes, and then RepartitionUpdated is raised; an empty array still causes both.
    public void DistributeManpowerCreation(Pair<GroundBattleTroopType, float>[] deltas)
    {
        for (int i = 0; i < deltas.Length; i++)
        {
            var pair = deltas[i];
            var troopTypeName = pair.First.ToString();
            float newWeight = GetTroopCustomWeight(pair.First) + pair.Second;

            var propertyName = string.Format(SimulationProperties.Empire.TroopTypeManpowerCustomWeight, troopTypeName);
            Empire.SetPropertyBaseValue(propertyName, newWeight);
        }
        Empire.Refresh(false);
        if (RepartitionUpdated != null)
        {
            RepartitionUpdated();
        }
    }

    // An unknown name logs an error. An upgrade that is already unlocked logs a warning and adds
    // nothing. Otherwise each of its descriptors is added to the empire, and a null descriptor
    // array is skipped.
    public void UnlockManpowerUpgrade(StaticString upgradeName)
    {
        ManpowerUpgradeDefinition upgrade = null;
        if (ManpowerUpgradesDatabase.TryGetValue(upgradeName, out upgrade))
        {
            if (upgrade.IsUnlocked(Empire))
            {
                Game.LogWarning("Trying to apply the same ManpowerUpgrade twice ({0})", upgradeName);
                return;
            }

            if (upgrade.Descriptors != null)
            {
                for (int i = 0; i < upgrade.Descriptors.Length; i++)
                {
                    Empire.AddDescriptor(upgrade.Descriptors[i]);
                }
            }
        }
        else
        {
            Game.LogError("ManpowerUpgrade {0} is unknown", upgradeName);
        }
    }

    // Builds the upgrade name from UpgradeNameFormat with the troop type's name and the rank, then
    // looks it up by that name.
    public bool TryGetManpowerUpgrade(GroundBattleTroopType troopType, int rank, out ManpowerUpgradeDefinition upgrade)
    {
        return TryGetManpowerUpgrade(string.Format(UpgradeNameFormat, troopType.ToString(), rank), out upgrade);
    }

    public bool TryGetManpowerUpgrade(StaticString name, out ManpowerUpgradeDefinition upgrade)
    {
        return ManpowerUpgradesDatabase.TryGetValue(name, out upgrade);
    }

    // Both the main-turn and finished-turn client states run the same manpower refresh check.
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    private void ClientUpdate()
    {
        if (ManpowerRefillDirty)
        {
            // The flag is cleared before the refresh, so if RefreshManpowerRefill sets it again,
            // the next client update handles it.
            ManpowerRefillDirty = false;
            RefreshManpowerRefill();
        }
    }

    // Computes each upgrade's state against the empire, passing null as the second argument, and
    // unlocks those reported as AutoUnlocked. UnlockManpowerUpgrade adds nothing for an upgrade
    // that is already unlocked.
    private void CheckManpowerUpgradeAutoUnlock()
    {
        for (int i = 0; i < ManpowerUpgrades.Length; i++)
        {
            var upgrade = ManpowerUpgrades[i];
            var state = upgrade.ComputeState(Empire, null);
            if (state == ManpowerUpgradeDefinition.State.AutoUnlocked)
            {
                UnlockManpowerUpgrade(upgrade.Name);
            }
        }
    }

}
