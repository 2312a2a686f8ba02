/*
 * Tracks this empire's happiness or obedience status, reveals luxury resources it has a stake in,
 * keeps its victory conditions and binds it to a player. RefreshHappinessStatus picks one status
 * from the current status set by value range. SetHappinessStatus swaps that status's simulation
 * descriptors and announces the change, and Refresh and RefreshHappinessStatus call each other
 * behind a guard flag. OnLoad subscribes to treasury and industry events, caches the galaxy and
 * computes the first status, and OnRelease undoes those subscriptions. The watched-luxury list is
 * static, so every MajorEmpire instance checks the same names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Databases = Cyrotor.Unity.Framework.Databases;
using Services = Cyrotor.Unity.Framework.Services;

[SerializationVersion(1u)]
public class MajorEmpire : Empire, IHappinessProvider, IGameEntity
{
    /// <summary>
    /// Name of the status set looked up in the database when neither a current nor a default set
    /// has been assigned.
    /// </summary>
    private static readonly StaticString DefaultDefaultHappinessStatusSet = "HappinessStatusSetEmpireDefault";

    /// <summary>
    /// Static, so one list serves all empires. AddWatchedLuxury keeps it free of duplicates, and
    /// the two treasury handlers read it.
    /// </summary>
    private static List<StaticString> watchedLuxuries = new List<StaticString>();

    /// <summary>
    /// Happiness value used for the last status pick; Refresh compares against it so a change made
    /// during a silent refresh still triggers a new pick later.
    /// </summary>
    private float previousHappinessValue;
    /// <summary>
    /// True while RefreshHappinessStatus runs its own Refresh, so that nested Refresh does not pick
    /// the status again and loop back into RefreshHappinessStatus.
    /// </summary>
    private bool refreshingHappinessStatus;
    /// <summary>
    /// Set in OnLoad and cleared in OnRelease; the luxury methods need it non-null.
    /// </summary>
    private Galaxy galaxy;
    /// <summary>
    /// Keyed by victory condition name; GetVictoryCondition adds entries on demand and the
    /// serializer saves the whole dictionary.
    /// </summary>
    private Dictionary<StaticString, VictoryCondition> victoryConditions = new Dictionary<StaticString, VictoryCondition>();

    public MajorEmpire(GameEntityGUID guid, StaticString name, MajorFaction faction, int colorIndex) : base(guid, name, faction, colorIndex)
    {
        Diagnostics.Log("[Faction] {0} has faction '{1}'.",name,faction.Name);
    }

    protected MajorEmpire()
    {
    }

    public static readonly StaticString EmpireSimRegistrationKey = new StaticString("Empire");

    /// <summary>
    /// Raised by SetHappinessStatus only when the status really changes, before the event service
    /// is notified.
    /// </summary>
    public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

    public HappinessStatusSetDefinition DefaultHappinessStatusSet { get; set; }

    public HappinessStatusDefinition CurrentHappinessStatus { get; private set; }

    public HappinessStatusSetDefinition CurrentHappinessStatusSet { get; set; }

    /// <summary>
    /// Switches on CanUseHonor in the same way as HappinessValue, so the tag always names the
    /// property being read.
    /// </summary>
    string IHappinessProvider.HappinessTag
    {
        get
        {
            return (!CanUseHonor) ? "EmpireHappiness" : "EmpireObedience";
        }
    }

    /// <summary>
    /// Reads Obedience when honor is usable and Happiness otherwise; status ranges are compared
    /// against this value.
    /// </summary>
    float IHappinessProvider.HappinessValue
    {
        get
        {
            StaticString property;
            if (CanUseHonor)
            {
                property = SimulationProperties.Empire.Obedience;
            }
            else
            {
                property = SimulationProperties.Empire.Happiness;
            }
            return GetPropertyValue(property);
        }
    }

    bool IHappinessProvider.CanUseHonor
    {
        get
        {
            return CanUseHonor;
        }
    }

    /// <summary>
    /// Reads the happiness value before and after the base refresh so both a change within this
    /// refresh and a drift since the last pick are caught.
    /// </summary>
    public override void Refresh(bool silent = false)
    {
        var hp = (IHappinessProvider)this;
        float prev = hp.HappinessValue;
        base.Refresh(silent);
        // Silent or destroyed refreshes return here, so the three fleet-visibility flags below
        // keep their previous values.
        if(silent || Destroyed)
        {
            return;
        }
        float hpv = hp.HappinessValue;
        // Example: last pick at 10, value 10 before the base refresh and 12 after; 12 differs from
        // 10, so the status is picked again. Equal values on both tests skip the pick and the
        // per-system refresh.
        if(!refreshingHappinessStatus && (System.Math.Abs(hpv - previousHappinessValue) > float.Epsilon || System.Math.Abs(prev - hpv) > float.Epsilon))
        {
            RefreshHappinessStatus();
            // Colonized systems recompute their own status after the empire's changes; destroyed
            // ones are skipped.
            DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            for(int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
                if(!departmentOfTheInterior.ColonizedStarSystems[i].Destroyed)
                    departmentOfTheInterior.ColonizedStarSystems[i].RefreshHappinessStatus(false);
        }
        // A property counts as true only when it is above float.Epsilon, so zero or negative
        // values read as false.
        SeesAllFleets = GetPropertyValue(SimulationProperties.Empire.SeesAllFleets) > float.Epsilon;
        SeesSomeEnemyFleets = GetPropertyValue(SimulationProperties.Empire.SeesSomeEnemyFleets) > float.Epsilon;
        FleetsCanBeSeenByEnemies = GetPropertyValue(SimulationProperties.Empire.FleetsCanBeSeenByEnemies) > float.Epsilon;
    }

    /// <summary>
    /// Resolves the status set lazily, then scans its definitions in order. A status matches when
    /// the value is at least MinValue and below MaxValue, and a negative bound means no limit on
    /// that side. The last matching entry wins. Example: value 25 with A (min -1, max 20) and B
    /// (min 20, max -1) picks B; value 20 also picks B because MaxValue is exclusive.
    /// </summary>
    public void RefreshHappinessStatus()
    {
        if(CurrentHappinessStatusSet == null)
        {
            HappinessStatusSetDefinition value;
            if(DefaultHappinessStatusSet != null)
            {
                value = DefaultHappinessStatusSet;
            }
            else
            {
                var database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
                // When the fallback set is missing from the database, the error is logged and
                // nothing changes: no status is set and no refresh runs.
                if (!database.TryGetValue(MajorEmpire.DefaultDefaultHappinessStatusSet, out value))
                {
                    Cyrotor.Diagnostics.LogError(Diagnostics.Flags.Data, "Could not find element '{0}'.", new object[]
                    {
                        MajorEmpire.DefaultDefaultHappinessStatusSet
                    });
                    return;
                }
            }
            // The chosen set's DefaultClass is expected among the empire's simulation tags.
            Game.Assert(SimulationObject.Tags.Contains(value.DefaultClass));
            CurrentHappinessStatusSet = value;
        }
        var hp = (IHappinessProvider)this;
        float hpv = hp.HappinessValue;
        HappinessStatusDefinition happinessStatusDefinition = null;
        for(int i = 0; i < CurrentHappinessStatusSet.HappinessStatusDefinitions.Length; i++)
        {
            HappinessStatusDefinition newStatus = CurrentHappinessStatusSet.HappinessStatusDefinitions[i];
            if((newStatus.MinValue < 0f || hpv >= newStatus.MinValue) && (newStatus.MaxValue < 0f || hpv < newStatus.MaxValue))
            {
                happinessStatusDefinition = newStatus;
            }
        }
        // Past this point a null result would reach SetHappinessStatus and clear the current
        // status.
        Game.AssertNotNull(happinessStatusDefinition);
        // Recorded before the nested Refresh so later Refresh calls compare against the value this
        // pick used.
        previousHappinessValue = hpv;
        if(happinessStatusDefinition != CurrentHappinessStatus)
        {
            SetHappinessStatus(happinessStatusDefinition);
        }
        // The flag makes the nested Refresh apply the new descriptors without starting another
        // pick. The finally block resets it even if Refresh throws, so later refreshes are not
        // blocked.
        refreshingHappinessStatus = true;
        try
        {
            Refresh(false);
        }
        finally
        {
            refreshingHappinessStatus = false;
        }
    }

    /// <summary>
    /// Removes every descriptor of the old status before adding those of the new one, so only one
    /// status affects the simulation at a time. CurrentHappinessStatus is not serialized here, and
    /// OnLoad recomputes it, which is why the descriptors it adds are asserted to be
    /// non-serializable.
    /// </summary>
    private void SetHappinessStatus(HappinessStatusDefinition newStatus)
    {
        if(newStatus == CurrentHappinessStatus)
        {
            return;
        }
        if(CurrentHappinessStatus != null)
        {
            var simulationDescriptors = CurrentHappinessStatus.GetDescriptors();
            foreach(var descriptor in simulationDescriptors)
            {
                RemoveDescriptor(descriptor);
            }
        }
        CurrentHappinessStatus = newStatus;
        if(CurrentHappinessStatus != null)
        {
            var simulationDescriptors = CurrentHappinessStatus.GetDescriptors();
            foreach(var descriptor in simulationDescriptors)
            {
                Data.Assert(!descriptor.IsSerializable, "SimulationDescriptor '{0}' is Serializable but it is used by HappinessStatuses.", new object[]
                {
                    descriptor.Name
                });
                AddDescriptor(descriptor, false);
            }
        }
        if(OnHappinessStatusChanged != null)
        {
            OnHappinessStatusChanged(this, new HappinessStatusChangedEventArgs(this));
        }
        // Besides the local event, a global EventHappinessStatusChanged goes through the event
        // service for other listeners.
        var serivce = Services.GetService<IEventService>();
        Game.AssertNotNull(serivce);
        serivce.Notify(new EventHappinessStatusChanged(this, this, newStatus));
    }

    /// <summary>
    /// Routes the set by its DefaultClass. When that equals this empire's simulation class, it
    /// becomes the empire default. Otherwise it becomes the default for colonized systems and each
    /// system is refreshed. Returns false only when the database or the named definition is
    /// missing, and returns true even when the interior agency is absent.
    /// </summary>
    public bool SetDefaultHappinessStatusSet(StaticString definitionName, bool overrideCurrentStatus)
    {
        var database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
        if(database == null)
        {
            Game.LogError("the happiness status set database is not available.");
            return false;
        }
        HappinessStatusSetDefinition happinessStatusSetDefinition;
        if(!database.TryGetValue(definitionName, out happinessStatusSetDefinition))
        {
            Game.LogError("the happiness status set definition {0} is not in the database.", new object[]
            {
                definitionName
            });
            return false;
        }
        if(happinessStatusSetDefinition.DefaultClass == SimulationObjectClass)
        {
            DefaultHappinessStatusSet = happinessStatusSetDefinition;
            // Without the override only the default changes. The current set stays, and
            // RefreshHappinessStatus falls back to the default only when the current set is null.
            if(overrideCurrentStatus)
            {
                CurrentHappinessStatusSet = happinessStatusSetDefinition;
            }
            RefreshHappinessStatus();
        }
        else
        {
            var departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            if(departmentOfTheInterior != null)
            {
                departmentOfTheInterior.DefaultColonizedStarSystemHappinessStatusSet = happinessStatusSetDefinition;
                foreach(ColonizedStarSystem colonizedStarSystem in departmentOfTheInterior.AllColonizedStarSystems)
                {
                    if(overrideCurrentStatus)
                    {
                        colonizedStarSystem.CurrentHappinessStatusSet = happinessStatusSetDefinition;
                    }
                    // Each system is refreshed whether or not its current set was replaced, so it
                    // can react to the new default.
                    colonizedStarSystem.RefreshHappinessStatus(false);
                }
            }
        }
        return true;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        MarkedForElimination = serializer.SerializeAttribute<bool>("MarkedForElimination", MarkedForElimination);
    }

    /// <summary>
    /// Version 1 and later also store the default happiness set through a DatabaseElementSerializer
    /// tied to the database, and the result is cast back to a definition. Data at version 0 skips
    /// it, and the property keeps whatever value it already had.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        victoryConditions = serializer.SerializeElement<StaticString, VictoryCondition>("VictoryConditions", victoryConditions);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            DefaultHappinessStatusSet = (HappinessStatusSetDefinition)serializer.SerializeElement<DatabaseElementSerializer<HappinessStatusSetDefinition>>("DefaultHappinessStatusSet", new DatabaseElementSerializer<HappinessStatusSetDefinition>(DefaultHappinessStatusSet, Databases.GetDatabase<HappinessStatusSetDefinition>(false)));
        }
    }

    /// <summary>
    /// A name is added once; repeated calls leave the list unchanged.
    /// </summary>
    public static void AddWatchedLuxury(StaticString luxuryName)
    {
        if (MajorEmpire.watchedLuxuries.Contains(luxuryName))
        {
            return;
        }
        MajorEmpire.watchedLuxuries.Add(luxuryName);
    }

    /// <summary>
    /// Removing a name that is not in the list does nothing.
    /// </summary>
    public static void RemoveWatchedLuxury(StaticString luxuryName)
    {
        MajorEmpire.watchedLuxuries.Remove(luxuryName);
    }

    /// <summary>
    /// Requires the galaxy cached by OnLoad; calling it before load or after release fails the
    /// assertion.
    /// </summary>
    public LuxuryState GetLuxuryState(StaticString luxuryName)
    {
        Game.AssertNotNull(this.galaxy);
        return this.galaxy.GetLuxuryState(luxuryName, this);
    }

    /// <summary>
    /// Unlike GetLuxuryState, it quietly does nothing when no galaxy is cached.
    /// </summary>
    public void RefreshLuxuryState(StaticString luxuryName)
    {
        if (this.galaxy == null)
        {
            return;
        }
        this.RefreshWatchedLuxuryState(luxuryName);
    }

    /// <summary>
    /// Promotes a luxury to Known for this empire when any of four tests passes: positive net
    /// income, positive stock, a boostable population tied to the luxury, or a deposit in a star
    /// system this empire can see. Each test runs only when the earlier ones found nothing. If the
    /// treasury cannot report the income or the stock, the method returns without revealing
    /// anything.
    /// </summary>
    private void RefreshWatchedLuxuryState(StaticString luxuryName)
    {
        Game.Assert(this.galaxy != null);
        LuxuryState luxuryState = this.galaxy.GetLuxuryState(luxuryName, this);
        // A state whose numeric value is 1 or more ends the check, so only lower states can be
        // promoted here.
        if ((int)luxuryState >= 1)
        {
            return;
        }
        bool revealSomething = false;
        DepartmentOfTheTreasury departmentOfTheTreasury = base.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        float val = 0f;
        if (!departmentOfTheTreasury.TryGetNetResourceValue(this, luxuryName, out val, false))
        {
            return;
        }
        // Only a strictly positive net amount counts; zero or negative income falls through to the
        // stock test.
        revealSomething = (val > 0f);
        if (!revealSomething)
        {
            float luxuryStock;
            if (!departmentOfTheTreasury.TryGetResourceStockValue(this, luxuryName, out luxuryStock, false))
            {
                return;
            }
            revealSomething = (luxuryStock > 0f);
        }
        if (!revealSomething)
        {
            DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            if (departmentOfTheInterior != null)
            {
                IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
                if (populationsManagementService != null)
                {
                    // The first population affinity linked to this luxury whose empire population
                    // is a PopulationEmpire that can be boosted is enough. Other kinds of
                    // population are ignored because the "as" cast returns null for them.
                    foreach (StaticString staticString in populationsManagementService.FindPopulationFromLuxury(luxuryName))
                    {
                        PopulationEmpire populationEmpire = departmentOfTheInterior.GetPopulationByAffinity(staticString) as PopulationEmpire;
                        if (populationEmpire != null && populationEmpire.CanBeBoosted)
                        {
                            revealSomething = true;
                            break;
                        }
                    }
                }
            }
        }
        if (!revealSomething)
        {
            // Walks every game node but only inspects star systems. The break after a matching
            // deposit is repeated at the planet and node levels so all three loops stop at the
            // first hit.
            for (int i = 0; i < this.galaxy.GameNodes.Length; i++)
            {
                StarSystemNode starSystemNode = this.galaxy.GameNodes[i] as StarSystemNode;
                if (starSystemNode != null)
                {
                    // Only star systems whose visibility for this empire is level 1 or above are
                    // searched for deposits.
                    if ((byte)starSystemNode.Visibility[this] >= 1)
                    {
                        for (int j = 0; j < starSystemNode.Planets.Count; j++)
                        {
                            Planet planet = starSystemNode.Planets[j];
                            for (int k = 0; k < planet.ResourceDeposits.Count; k++)
                            {
                                ResourceDeposit resourceDeposit = planet.ResourceDeposits[k];
                                // Each deposit is expected to have a related resource definition,
                                // whose name is compared with the luxury name.
                                Game.AssertNotNull(resourceDeposit.Definition.RelatedResourceDefinition);
                                if (resourceDeposit.Definition.RelatedResourceDefinition.Name == luxuryName)
                                {
                                    revealSomething = true;
                                    break;
                                }
                            }
                            if (revealSomething)
                            {
                                break;
                            }
                        }
                    }
                    if (revealSomething)
                    {
                        break;
                    }
                }
            }
        }
        if (revealSomething)
        {
            this.galaxy.SetLuxuryState(luxuryName, this, LuxuryState.Known);
        }
    }

    /// <summary>
    /// Recomputes a luxury only when it is on the watched list; other resource changes are ignored.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        StaticString staticString = eventArgs.ResourceDefinition.Name;
        if (MajorEmpire.watchedLuxuries.Contains(staticString))
        {
            this.RefreshWatchedLuxuryState(staticString);
        }
    }

    /// <summary>
    /// Re-checks every watched luxury once the treasury's collection pass ends, catching changes no
    /// single property event reported.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        for (int i = 0; i < MajorEmpire.watchedLuxuries.Count; i++)
        {
            this.RefreshWatchedLuxuryState(MajorEmpire.watchedLuxuries[i]);
        }
    }

    /// <summary>
    /// Lazy iterator over the dictionary, so adding a condition while it is enumerated, for example
    /// through GetVictoryCondition, throws InvalidOperationException.
    /// </summary>
    public IEnumerable<VictoryCondition> VictoryConditions
    {
        get
        {
            foreach (KeyValuePair<StaticString, VictoryCondition> keyValuePair in this.victoryConditions)
            {
                yield return keyValuePair.Value;
            }
            yield break;
        }
    }

    /// <summary>
    /// Raised on every SetVictoryConditionRank call, even when the rank is unchanged.
    /// </summary>
    public event EventHandler<EventArgs> VictoryRankRefreshed;

    public float GlobalScore { get; set; }

    public float AccumulatedGrowth
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.EmpireGrowthAccumulator);
        }
    }

    public float AccumulatedResearch
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.EmpireResearchAccumulator);
        }
    }

    public float AccumulatedProduction
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.EmpireProductionAccumulator);
        }
    }

    public float AccumulatedMoney
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.EmpireMoneyAccumulator);
        }
    }

    public float AccumulatedEmpirePoint
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointAccumulator);
        }
    }

    public float AccumulatedCommandPoints
    {
        get
        {
            return base.GetPropertyValue(SimulationProperties.Empire.CommandPointsAccumulator);
        }
    }

    /// <summary>
    /// Sums five accumulators and leaves out command points. Example: empire point 10, growth 20,
    /// money 30, production 40 and research 50 give 150.
    /// </summary>
    public float AccumulatedFIDSI
    {
        get
        {
            return this.AccumulatedEmpirePoint + this.AccumulatedGrowth + this.AccumulatedMoney + this.AccumulatedProduction + this.AccumulatedResearch;
        }
    }

    /// <summary>
    /// Reads AllColonizedStarSystemsCount, while NumberOfColonizedSystems counts the
    /// ColonizedStarSystems list.
    /// </summary>
    public int NumberOfColonizedSystemsIncludingLostOnes
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            return departmentOfTheInterior.AllColonizedStarSystemsCount;
        }
    }

    public int NumberOfColonizedSystems
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            return departmentOfTheInterior.ColonizedStarSystems.Count;
        }
    }

    /// <summary>
    /// Each system adds its Level plus one, so a level-0 system still counts. Example: levels 0 and
    /// 2 give 1 + 3 = 4.
    /// </summary>
    public int SumOfColonizedStarSystemsLevels
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = base.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            int levelSum = 0;
            for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
            {
                levelSum += departmentOfTheInterior.ColonizedStarSystems[i].Level + 1;
            }
            return levelSum;
        }
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public int NumberOfCuriositiesDiscovered
    {
        get
        {
            return Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Empire.CuriositiesDiscovered));
        }
    }

    /// <summary>
    /// Copies the values into a list first so entries can be removed from the dictionary inside the
    /// loop. A condition is dropped when its definition is null or its name is not allowed. Every
    /// allowed name is then fetched or created and initialized, so a dropped condition that is
    /// still allowed comes back as a new one.
    /// </summary>
    public void LoadVictoryConditions(List<StaticString> allowedVictories)
    {
        List<VictoryCondition> list = new List<VictoryCondition>(this.victoryConditions.Values);
        for (int i = 0; i < list.Count; i++)
        {
            VictoryCondition existingCondition = list[i];
            if (existingCondition.Definition == null || !allowedVictories.Contains(existingCondition.VictoryConditionDefinitionName))
            {
                this.victoryConditions.Remove(existingCondition.VictoryConditionDefinitionName);
            }
        }
        for (int j = 0; j < allowedVictories.Count; j++)
        {
            VictoryCondition allowedCondition = this.GetVictoryCondition(allowedVictories[j]);
            allowedCondition.Initialize();
        }
    }

    /// <summary>
    /// Never returns null: an unknown name creates and stores a new condition. HasAchievedVictory
    /// and VictoryCompareTo therefore add entries as a side effect.
    /// </summary>
    public VictoryCondition GetVictoryCondition(StaticString name)
    {
        Game.AssertNotNull(this.victoryConditions);
        VictoryCondition victoryCondition;
        if (!this.victoryConditions.TryGetValue(name, out victoryCondition))
        {
            victoryCondition = new VictoryCondition(name);
            this.victoryConditions.Add(name, victoryCondition);
        }
        return victoryCondition;
    }

    public void AchieveVictory(StaticString victoryConditionName)
    {
        VictoryCondition victoryCondition = this.GetVictoryCondition(victoryConditionName);
        victoryCondition.Achieve();
    }

    /// <summary>
    /// Mirrors the rank into a simulation property named after the condition with "Ranking"
    /// appended, so "X" writes "XRanking". This happens only when the simulation object already has
    /// that property; otherwise only the condition itself is updated.
    /// </summary>
    public void SetVictoryConditionRank(StaticString victoryConditionName, int rank, bool isExAequo = false)
    {
        VictoryCondition victoryCondition = this.GetVictoryCondition(victoryConditionName);
        victoryCondition.Rank = rank;
        victoryCondition.ExAequo = isExAequo;
        StaticString rankingPropertyName = string.Format("{0}Ranking", victoryConditionName);
        if (this.SimulationObject.GetProperty(rankingPropertyName) != null)
        {
            this.SetPropertyBaseValue(rankingPropertyName, (float)rank);
        }
        if (this.VictoryRankRefreshed != null)
        {
            this.VictoryRankRefreshed(this, new EventArgs());
        }
    }

    /// <summary>
    /// Scans only the stored conditions and, unlike HasAchievedVictory, creates none.
    /// </summary>
    public bool HasAchievedAnyVictory()
    {
        foreach (KeyValuePair<StaticString, VictoryCondition> keyValuePair in this.victoryConditions)
        {
            if (keyValuePair.Value.Achieved)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAchievedVictory(StaticString victoryConditionName)
    {
        VictoryCondition victoryCondition = this.GetVictoryCondition(victoryConditionName);
        return victoryCondition.Achieved;
    }

    /// <summary>
    /// An empire that has achieved the victory ranks ahead of one that has not. When both or
    /// neither have it, VictoryCondition.CompareTo decides.
    /// </summary>
    public int VictoryCompareTo(MajorEmpire other, StaticString victoryType)
    {
        bool hasAchievedVictory = this.HasAchievedVictory(victoryType);
        bool otherHasAchievedVictory = other.HasAchievedVictory(victoryType);
        if (hasAchievedVictory && !otherHasAchievedVictory)
        {
            return 1;
        }
        if (!hasAchievedVictory && otherHasAchievedVictory)
        {
            return -1;
        }
        VictoryCondition ownCondition = this.GetVictoryCondition(victoryType);
        VictoryCondition otherCondition = other.GetVictoryCondition(victoryType);
        return ownCondition.CompareTo(otherCondition);
    }

    /// <summary>
    /// Adds system production spent on victory-wonder constructions to a running total. Other
    /// subcategories and other resources are ignored. Example: a total of 100 plus a spend of 25
    /// gives 125.
    /// </summary>
    private void DepartmentOfIndustry_ResourceSpentOnConstruction(object sender, ResourceSpentOnConstructionEventArgs e)
    {
        if (((ICategoryProvider)e.Construction.ConstructibleElement).SubCategory != VictoryManager.ConstructibleSubCategoryVictoryWonder)
        {
            return;
        }
        if (e.ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
        {
            return;
        }
        float propertyBaseValue = base.SimulationObject.GetPropertyBaseValue(SimulationProperties.Empire.ProductionSpentOnVictoryWonders);
        base.SimulationObject.SetPropertyBaseValue(SimulationProperties.Empire.ProductionSpentOnVictoryWonders, propertyBaseValue + e.Amount);
    }

    /// <summary>
    /// Raised from BindPlayer after the player is registered and before game modifiers are updated.
    /// </summary>
    public event MajorEmpire.PlayerBondEventHandler OnPlayerBond;

    /// <summary>
    /// The faction is stored as a MajorFaction. The setter asserts the type, and a value of any
    /// other type would be stored as null by the "as" cast.
    /// </summary>
    public override Faction Faction
    {
        get
        {
            return this.MajorFaction;
        }
        protected set
        {
            Game.Assert(value is MajorFaction);
            this.MajorFaction = (value as MajorFaction);
        }
    }

    public MajorFaction MajorFaction { get; private set; }

    /// <summary>
    /// Set by BindPlayer and cleared by UnbindPlayer.
    /// </summary>
    public Player Player { get; private set; }

    /// <summary>
    /// Whether the AI plays this empire; BindPlayer sets it from the player's execution mode and the
    /// client switches it when a human leaves or takes the slot.
    /// </summary>
    public bool IsControlledByAI { get; set; }

    /// <summary>
    /// With no bound player the raw Name is returned. Headless players get an AI name built from
    /// the affinity and empire index, graphical players a name built from the player's name, and
    /// any other player type throws.
    /// </summary>
    public override string LocalizedName
    {
        get
        {
            if (this.Player == null)
            {
                return this.Name;
            }
            switch (this.Player.Type)
            {
                case PlayerType.Headless:
                    return MajorEmpire.GenerateAIName(this.Faction.AffinityMapping.Name, base.Index);
                case PlayerType.Graphical:
                    return MajorEmpire.GenerateHumanName(this.Player.LocalizedName);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Updated from simulation properties on each non-silent Refresh of an empire that is not
    /// destroyed.
    /// </summary>
    public bool SeesAllFleets { get; private set; }

    public bool SeesSomeEnemyFleets { get; private set; }

    public bool FleetsCanBeSeenByEnemies { get; private set; }

    /// <summary>
    /// Looks only at the first active minigame. It returns an empty string when no minigame is
    /// active or this empire has no team in it.
    /// </summary>
    public string MetaplotTeamName
    {
        get
        {
            IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
            if (minigamesManagementService.ActiveMinigames.Count == 0)
            {
                return string.Empty;
            }
            Minigame minigame = minigamesManagementService.ActiveMinigames[0];
            MinigameTeam team = minigame.GetTeam(this);
            if (team == null)
            {
                return string.Empty;
            }
            return team.Name;
        }
    }

    /// <summary>
    /// Lists every hacking program in the database whose prerequisites pass for this empire,
    /// checked with a null second argument.
    /// </summary>
    public List<string> GetAvailablePrograms()
    {
        List<string> list = new List<string>();
        Cyrotor.Unity.Framework.IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>(false);
        foreach (HackingProgramDefinition hackingProgramDefinition in database)
        {
            bool prerequisitesMet = hackingProgramDefinition.CheckPrerequisites(this, null);
            if (prerequisitesMet)
            {
                list.Add(hackingProgramDefinition.Name);
            }
        }
        return list;
    }

    /// <summary>
    /// Returns -1 when there is no best system, otherwise the node index of the best system's
    /// position.
    /// </summary>
    public int GetBestSystem()
    {
        ColonizedStarSystem bestSystem = GetAgency<DepartmentOfTheInterior>().BestSystem;
        if (bestSystem == null)
        {
            return -1;
        }
        return bestSystem.NodePosition.NodeIndex;
    }

    /// <summary>
    /// Two affinities reuse the Terran leader names. Example: "AffinityMappingMezari" with index 3
    /// builds the key "%AILeaderAffinityMappingTerrans3", which is then wrapped in the AI name
    /// format.
    /// </summary>
    public static string GenerateAIName(string affinityName, int index)
    {
        if (affinityName == "AffinityMappingSheredyn" || affinityName == "AffinityMappingMezari")
        {
            affinityName = "AffinityMappingTerrans";
        }
        return Gui.Localize("%EmpireNameFormatAI", new object[]
        {
            Gui.Localize("%AILeader" + affinityName + index)
        });
    }

    public static string GenerateHumanName(string playerName)
    {
        return Gui.Localize("%EmpireNameFormatHuman", new object[]
        {
            playerName
        });
    }

    /// <summary>
    /// The base handling runs first, and then the science department does its post-trait work.
    /// </summary>
    public override void OnFactionTraitCommandsExecuted()
    {
        base.OnFactionTraitCommandsExecuted();
        base.GetAgency<DepartmentOfScience>().PostFactionTraitCommandsExecution();
    }

    /// <summary>
    /// Sets the AI flag from the player's execution mode. A mode not listed in the switch leaves
    /// the flag unchanged. The method then registers the player, raises OnPlayerBond and updates
    /// the game modifiers, expecting the game service to hold a Game. A null player throws before
    /// any state changes.
    /// </summary>
    public void BindPlayer(Player player)
    {
        if (player == null)
        {
            throw new NullReferenceException("player");
        }
        this.Player = player;
        switch (player.AiExecutionMode)
        {
            case AIPlayerExecutionMode.ARTIFICIAL_INTELLIGENCE:
                this.IsControlledByAI = true;
                break;
            case AIPlayerExecutionMode.NOT_ACTIVATED:
            case AIPlayerExecutionMode.ARTIFICIAL_STUPIDITY:
                this.IsControlledByAI = false;
                break;
        }
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        playerRepositoryService.Register(player);
        if (this.OnPlayerBond != null)
        {
            this.OnPlayerBond(this, player);
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        this.UpdateGameModifiers(game);
    }

    /// <summary>
    /// Expects the given player to be the one that is bound. It unregisters that player and clears
    /// Player but leaves IsControlledByAI as it was.
    /// </summary>
    public void UnbindPlayer(Player player)
    {
        if (player == null)
        {
            throw new NullReferenceException("player");
        }
        Game.Assert(this.Player == player);
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        playerRepositoryService.Unregister(player);
        this.Player = null;
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        yield break;
    }

    /// <summary>
    /// Runs after the base load so the agencies exist before their events are subscribed. The
    /// galaxy is cached here, and the status is computed because CurrentHappinessStatus is not part
    /// of the saved data.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        DepartmentOfTheTreasury departmentOfTheTreasury = base.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
        }
        DepartmentOfIndustry departmentOfIndustry = base.GetAgency<DepartmentOfIndustry>();
        if (departmentOfIndustry != null)
        {
            departmentOfIndustry.ResourceSpentOnConstruction += this.DepartmentOfIndustry_ResourceSpentOnConstruction;
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = (Game)gameService.Game;
        Game.AssertNotNull(game);
        this.galaxy = game.Galaxy;
        Game.AssertNotNull(this.galaxy);
        this.RefreshHappinessStatus();
        yield break;
    }

    /// <summary>
    /// GetAgency calls elsewhere in this class find these departments only after this runs; the
    /// base agencies are added first.
    /// </summary>
    protected override void CreateAgencies()
    {
        base.CreateAgencies();
        AddAgency(new DepartmentOfDefense(this));
        AddAgency(new DepartmentOfDomesticAffairs(this));
        AddAgency(new DepartmentOfForeignAffairs(this));
        AddAgency(new DepartmentOfIndustry(this));
        AddAgency(new DepartmentOfLabour(this));
        AddAgency(new DepartmentOfTheInterior(this));
        AddAgency(new DepartmentOfTheTreasury(this));
        AddAgency(new DepartmentOfTransportation(this));
        AddAgency(new DepartmentOfScience(this));
        AddAgency(new DepartmentOfDevelopment(this));
        AddAgency(new DepartmentOfEducation(this));
        AddAgency(new DepartmentOfInternalAffairs(this));
        AddAgency(new DepartmentOfIntelligence(this));
        AddAgency(new DepartmentOfCommerce(this));
    }

    /// <summary>
    /// Clears the galaxy first so RefreshLuxuryState becomes a no-op. It then removes the same
    /// three handlers OnLoad added and releases the base last.
    /// </summary>
    protected override void OnRelease()
    {
        this.galaxy = null;
        DepartmentOfTheTreasury departmentOfTheTreasury = base.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
        }
        DepartmentOfIndustry departmentOfIndustry = base.GetAgency<DepartmentOfIndustry>();
        if (departmentOfIndustry != null)
        {
            departmentOfIndustry.ResourceSpentOnConstruction -= this.DepartmentOfIndustry_ResourceSpentOnConstruction;
        }
        base.OnRelease();
    }

    /// <summary>
    /// Signature of OnPlayerBond: the empire and the player just bound to it.
    /// </summary>
    public delegate void PlayerBondEventHandler(MajorEmpire empire, Player player);
}
