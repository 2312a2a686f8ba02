public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, System.Collections.Generic.IEnumerable<SpaceRoots>, System.Collections.IEnumerable
{
    /// <summary>
    /// Re-reads the node's exploration state for this empire, moves the node's count from its old
    /// bucket to its new one in nodeExplorationStatesProgress and, unless silent, counts newly
    /// identified nodes and raises an event for each discovery milestone that the identified
    /// percentage crosses. LoadExplorationProgress calls it silently for every node to seed both
    /// tables.
    /// </summary>
    public void NotifyNodeExplorationStateChange(GameNode node, bool silent = false)
    {
        // A node not yet tracked is treated as Unrevealed, so a node first seen at Identified or
        // above counts as newly identified.
        EntityExploration.State previousState = EntityExploration.State.Unrevealed;
        if (nodeExplorationStates != null && nodeExplorationStates.ContainsKey(node))
        {
            previousState = nodeExplorationStates[node];
        }
        // The previous state is read before the null guard below, so the read above checks
        // nodeExplorationStates for null itself.
        EntityExploration.State newState = node.Exploration.GetState((Cyrotor.Unity.Game.Empire)this.empire);
        // Nodes flagged IgnoreForGalaxyDiscovery never enter the tables, so they count in neither
        // the buckets nor the percentage. The tables are null until LoadExplorationProgress
        // creates them, and calls made before then change nothing.
        if (nodeExplorationStates == null || nodeExplorationStatesProgress == null || node.IgnoreForGalaxyDiscovery)
        {
            return;
        }
        // The old percentage is only needed to detect a milestone crossing, so silent calls skip
        // computing it.
        float previousExplorationPercent = 0f;
        if (!silent)
        {
            previousExplorationPercent = GetNodesExplorationProgressRatio(EntityExploration.State.Identified) * 100f;
        }
        // Seeds the new state's bucket at zero so that the increment below has a key to add to.
        if (!nodeExplorationStatesProgress.ContainsKey(newState))
        {
            nodeExplorationStatesProgress[newState] = 0;
        }
        // Decrementing the old bucket before the overwrite keeps the buckets summing to the number
        // of tracked nodes. If the state is unchanged, the same bucket goes down and back up, for
        // a net change of zero.
        if (nodeExplorationStates.ContainsKey(node))
        {
            nodeExplorationStatesProgress[nodeExplorationStates[node]]--;
        }
        nodeExplorationStates[node] = newState;
        nodeExplorationStatesProgress[newState]++;
        if (!silent)
        {
            // This relies on the enum's ordering. Only a move from below Identified to Identified
            // or above counts, so moves between states at or above Identified add nothing.
            if (previousState < EntityExploration.State.Identified && newState >= EntityExploration.State.Identified)
            {
                this.NodesIdentifiedThisTurnCount++;
            }
            float newExplorationPercent = GetNodesExplorationProgressRatio(EntityExploration.State.Identified) * 100f;
            // A milestone fires when the percentage goes from strictly below it to at or above it.
            // With milestones 50 and 100, a move from 48 to 52 fires only 50, and a move from 99
            // to 100 fires only 100. One change that jumps past several milestones fires each of
            // them. If the percentage later drops and rises again, the milestone fires again.
            for (int i = 0; i < discoveryMilestones.Length; i++)
            {
                int milestonePercent = discoveryMilestones[i];
                if (previousExplorationPercent < (float)milestonePercent && newExplorationPercent >= (float)milestonePercent)
                {
                    // The event service is looked up only when a milestone is actually crossed.
                    Cyrotor.Unity.Event.IEventService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
                    global::Game.AssertNotNull(service);
                    service.Notify(new EventGalaxyDiscoveryMilestoneReached(this.empire, milestonePercent));
                }
            }
        }
    }

    /// <summary>
    /// Loads the milestone percentages from the registry and replaces both tracking tables with
    /// empty ones. For a MajorEmpire it then replays every galaxy node silently, so the tables
    /// match the current states without firing events or raising NodesIdentifiedThisTurnCount.
    /// Other empires start with empty tables, which later notifications fill one node at a time.
    /// </summary>
    private void LoadExplorationProgress()
    {
        discoveryMilestones = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<int>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/GalaxyDiscoveryMilestones", "50;100");
        nodeExplorationStates = new System.Collections.Generic.Dictionary<GameNode, EntityExploration.State>();
        nodeExplorationStatesProgress = new System.Collections.Generic.Dictionary<EntityExploration.State, int>();
        if (base.Empire is MajorEmpire)
        {
            Game game = this.gameService.Target.Game as Game;
            global::Game.AssertNotNull(game);
            GameNode[] gameNodes = game.Galaxy.GameNodes;
            global::Game.AssertNotNull(gameNodes);
            for (int i = 0; i < gameNodes.Length; i++)
            {
                GameNode gameNode = gameNodes[i];
                global::Game.AssertNotNull(gameNode);
                // With silent set to true, the identified-this-turn counter is not touched and no
                // milestone events are raised during seeding.
                this.NotifyNodeExplorationStateChange(gameNode, true);
            }
        }
    }

    /// <summary>
    /// Ignores which technology was unlocked and checks only HasWormholeTechnology. The flag is set
    /// before the loop, so the links are refreshed at most once: on the first unlock after the
    /// empire has wormhole technology. Because the flag is saved in SerializeAttributes from
    /// version 1 on, a loaded game does not repeat the refresh.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        if (this.revealWormholesProcessed)
        {
            return;
        }
        if (!this.empire.HasWormholeTechnology)
        {
            return;
        }
        this.revealWormholesProcessed = true;
        // Each link in the galaxy recomputes its exploration state for this empire.
        for (int i = 0; i < this.Game.Galaxy.Links.Count; i++)
        {
            Link link = this.Game.Galaxy.Links[i];
            link.RefreshExplorationState(this.empire);
        }
    }

    /// <summary>
    /// The same method both reads and writes. Each SerializeAttribute call receives the current
    /// value and its result is assigned back, so a write stores the field and a read replaces it.
    /// Fields added in later save versions are gated on versionNumber, so an older save leaves them
    /// at their current values. versionNumber is kept in a field that SerializeElements also uses
    /// for its gating.
    /// </summary>
    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.versionNumber = versionProvider.GetVersionNumber();
        if (this.versionNumber >= 1U)
        {
            this.revealWormholesProcessed = serializer.SerializeAttribute<bool>("RevealWormholesProcessed", this.revealWormholesProcessed);
        }
        if (this.versionNumber >= 4U)
        {
            this.RebellionValue = serializer.SerializeAttribute<float>("RebellionValue", this.RebellionValue);
        }
        // These two attributes are handled in every version, without a version gate.
        this.superColonizationWasFree = serializer.SerializeAttribute<bool>("SuperColonizationWasFree", this.superColonizationWasFree);
        this.bestSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("BestSystemGUID", this.bestSystemGUID);
        if (this.versionNumber >= 12U)
        {
            this.lastDisplacementTurn = serializer.SerializeAttribute<int>("LastDisplacementTurn", this.lastDisplacementTurn);
        }
    }

    /// <summary>
    /// The version gates here use the versionNumber stored by SerializeAttributes, so this method
    /// depends on that call having run earlier in the same pass. Star systems, lost systems and
    /// rooted nodes are stored as GUID lists built from the live objects. On read this method only
    /// fills those GUID fields and does not turn them back into objects.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.uniques = serializer.SerializeElement<Cyrotor.Unity.Simulation.SimulationObjectWrapper>("Uniques", this.uniques, new Cyrotor.Serialization.SerializationOption[0]);
        // On write this stores the home node's GUID, or the fallback GUID when there is no home
        // node. On read the result goes into serializeHomeSystemNodeGUID, not into HomeSystemNode.
        this.serializeHomeSystemNodeGUID = serializer.SerializeElement<GameEntityGUID>("HomeSystemNodeGUID", (this.HomeSystemNode != null) ? this.HomeSystemNode.GUID : GameEntityGUID.Zero, new Cyrotor.Serialization.SerializationOption[0]);
        // The GUID list is rebuilt from starSystems on every call, reads included. On read the
        // serializer's result then replaces it.
        this.starSystemGuids = this.starSystems.ConvertAll<GameEntityGUID>((ColonizedStarSystem match) => match.GUID);
        this.starSystemGuids = serializer.SerializeElement<GameEntityGUID>("StarSystems", this.starSystemGuids, "GUID");
        this.starSystemsLostGuids = this.starSystemsLost.ConvertAll<GameEntityGUID>((ColonizedStarSystem match) => match.GUID);
        this.starSystemsLostGuids = serializer.SerializeElement<GameEntityGUID>("StarSystemsLost", this.starSystemsLostGuids, "GUID");
        // The return value is not assigned, so on read this depends on the serializer filling the
        // existing populationsByAffinity instance.
        serializer.SerializeElement<Cyrotor.StaticString, Population>("Population", this.populationsByAffinity, Cyrotor.Serialization.SerializationOption.KeysInElements);
        if (this.versionNumber >= 2U)
        {
            this.AssimilatedPopulationAffinities = serializer.SerializeElement<Cyrotor.StaticString>("AssimilatedPopulationAffinities", this.AssimilatedPopulationAffinities);
            // On read, assimilatedPopulationForAI is rebuilt from the affinities. Each name found
            // in the PopulationDefinition database adds that definition's population affinity
            // name, and names that are not found are skipped. The list can therefore be shorter
            // than AssimilatedPopulationAffinities.
            if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && this.AssimilatedPopulationAffinities != null)
            {
                this.assimilatedPopulationForAI = new System.Collections.Generic.List<Cyrotor.StaticString>();
                Cyrotor.Unity.Framework.IDatabase<PopulationDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationDefinition>(false);
                for (int i = 0; i < this.AssimilatedPopulationAffinities.Count; i++)
                {
                    PopulationDefinition populationDefinition = null;
                    if (database.TryGetValue(this.AssimilatedPopulationAffinities[i], out populationDefinition))
                    {
                        this.assimilatedPopulationForAI.Add(populationDefinition.GetPopulationAffinityName());
                    }
                }
            }
        }
        if (this.versionNumber >= 3U)
        {
            this.populationCollectionBonusThresholdsNotified = serializer.SerializeElement<Cyrotor.StaticString, System.Collections.Generic.List<int>>("PopulationCollectionBonusThresholdsNotified", this.populationCollectionBonusThresholdsNotified);
        }
        if (this.versionNumber >= 5U)
        {
            // Before serializing, the stock keyed by definition is turned into a dictionary keyed
            // by name. Two definitions with the same Name would make Add throw. When
            // TimeBubblesStock is null, whatever timeBubbleStockByName already holds is passed on
            // unchanged. On read only timeBubbleStockByName is replaced; TimeBubblesStock is not
            // touched here.
            if (this.TimeBubblesStock != null)
            {
                this.timeBubbleStockByName = new System.Collections.Generic.Dictionary<string, int>();
                foreach (System.Collections.Generic.KeyValuePair<TimeBubbleDefinition, int> timeBubbleStock in this.TimeBubblesStock)
                {
                    this.timeBubbleStockByName.Add((string)timeBubbleStock.Key.Name, timeBubbleStock.Value);
                }
            }
            this.timeBubbleStockByName = serializer.SerializeElement<string, int>("TimeBubbleStock", this.timeBubbleStockByName, new Cyrotor.Serialization.SerializationOption[]
            {
                Cyrotor.Serialization.SerializationOption.KeysInElements
            });
            this.timeBubbles = serializer.SerializeElement<TimeBubble>("TimeBubbles", this.timeBubbles, new Cyrotor.Serialization.SerializationOption[]
            {
                Cyrotor.Serialization.SerializationOption.KeysInElements
            });
        }
        if (this.versionNumber >= 6U)
        {
            // The definition is wrapped together with its database for serialization, and the
            // result is cast back to the definition type.
            this.DefaultColonizedStarSystemHappinessStatusSet = (HappinessStatusSetDefinition)serializer.SerializeElement<Cyrotor.Serialization.DatabaseElementSerializer<HappinessStatusSetDefinition>>("DefaultColonizedStarSystemHappinessStatusSet", new Cyrotor.Serialization.DatabaseElementSerializer<HappinessStatusSetDefinition>(this.DefaultColonizedStarSystemHappinessStatusSet, Cyrotor.Unity.Framework.Databases.GetDatabase<HappinessStatusSetDefinition>(false)));
        }
        if (this.versionNumber >= 7U)
        {
            this.colonizedPlanetTypes = serializer.SerializeElement<Cyrotor.StaticString>("ColonizedPlanetTypes", this.colonizedPlanetTypes);
        }
        if (this.versionNumber >= 8U)
        {
            // Each rooted entity is saved as its node's GUID, under the element name
            // RootingEntitiesGuids.
            this.rootedNodesGuids = this.roots.ConvertAll<GameEntityGUID>((SpaceRoots match) => match.Node.GUID);
            this.rootedNodesGuids = serializer.SerializeElement<GameEntityGUID>("RootingEntitiesGuids", this.rootedNodesGuids, "GUID");
        }
        // After reading, every held and lost star system and every population is attached as a
        // child of the owning empire. This happens after those sections are read and before the
        // later versioned sections.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            for (int j = 0; j < this.starSystems.Count; j++)
            {
                ((Agency)this).Empire.AddChild(this.starSystems[j]);
            }
            for (int k = 0; k < this.starSystemsLost.Count; k++)
            {
                ((Agency)this).Empire.AddChild(this.starSystemsLost[k]);
            }
            foreach (System.Collections.Generic.KeyValuePair<Cyrotor.StaticString, Population> affinityPopulation in this.PopulationsByAffinity)
            {
                ((Agency)this).Empire.AddChild(affinityPopulation.Value);
            }
        }
        if (this.versionNumber >= 9U)
        {
            this.CommandsWaitingForHomeSystem = serializer.SerializeElement<FactionTrait.Command>("CommandsWaitingForHomeSystem", this.CommandsWaitingForHomeSystem);
        }
        if (this.versionNumber >= 10U)
        {
            this.serializableQuestEffectsAffectingPopulation = serializer.SerializeElement<GameEntityGUID>("QuestEffectsAffectingPopulation", this.serializableQuestEffectsAffectingPopulation);
        }
        // TraitorPopulations is skipped in every version, so its content is neither read into nor
        // written from this object.
        serializer.Skip("TraitorPopulations");
        // The element gates jump from 10 to 13. The version-12 field is the LastDisplacementTurn
        // attribute in SerializeAttributes.
        if (this.versionNumber >= 13U)
        {
            this.displacementEffects = serializer.SerializeElement<DisplacementEffect>("DisplacementEffects", this.displacementEffects);
        }
        if (this.versionNumber >= 14U)
        {
            this.allDisplaceSpecialNodeTypes = serializer.SerializeElement<Cyrotor.StaticString>("AllDisplaceSpecialNodeTypes", this.allDisplaceSpecialNodeTypes);
        }
    }

    /// <summary>
    /// Reads the registry formula on first use, tokenizes it into reverse Polish notation and
    /// caches the result. If the value is missing or empty, or tokenizing throws, the error is
    /// logged and null is returned without caching, so the next access tries again.
    /// </summary>
    private object[] InfluenceConversionGainNoneFormulaTokens
    {
        get
        {
            if (this.influenceConversionGainNoneFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionGainNoneFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionGainNoneFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionGainNoneFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionGainNoneFormulaTokens;
        }
    }

    /// <summary>
    /// Uses the same lazy load and cache as above for the Owner formula, which
    /// ComputeInfluenceConversionGain_Owner consumes.
    /// </summary>
    private object[] InfluenceConversionGainOwnerFormulaTokens
    {
        get
        {
            if (this.influenceConversionGainOwnerFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionGainOwnerFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionGainOwnerFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionGainOwnerFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionGainOwnerFormulaTokens;
        }
    }

    /// <summary>
    /// Uses the same lazy load and cache for the Friend formula.
    /// </summary>
    private object[] InfluenceConversionGainFriendFormulaTokens
    {
        get
        {
            if (this.influenceConversionGainFriendFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionGainFriendFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionGainFriendFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionGainFriendFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionGainFriendFormulaTokens;
        }
    }

    /// <summary>
    /// Uses the same lazy load and cache for the Neutral formula.
    /// </summary>
    private object[] InfluenceConversionGainNeutralFormulaTokens
    {
        get
        {
            if (this.influenceConversionGainNeutralFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionGainNeutralFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionGainNeutralFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionGainNeutralFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionGainNeutralFormulaTokens;
        }
    }

    /// <summary>
    /// Uses the same lazy load and cache for the Foe formula.
    /// </summary>
    private object[] InfluenceConversionGainFoeFormulaTokens
    {
        get
        {
            if (this.influenceConversionGainFoeFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionGainFoeFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionGainFoeFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionGainFoeFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionGainFoeFormulaTokens;
        }
    }

    /// <summary>
    /// Uses the same lazy load and cache for the lifeforce formula, which only
    /// GetPopulationConsumptionValues uses.
    /// </summary>
    private object[] InfluenceConversionLifeforceFormulaTokens
    {
        get
        {
            if (this.influenceConversionLifeforceFormulaTokens == null)
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(InfluenceConversionLifeforceFormulaRegistryKey);
                if (string.IsNullOrEmpty(value))
                {
                    global::Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
                    {
                        InfluenceConversionLifeforceFormulaRegistryKey
                    });
                    return null;
                }
                try
                {
                    this.influenceConversionLifeforceFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
                }
                catch (System.Exception ex)
                {
                    global::Game.LogException(ex);
                    return null;
                }
            }
            return this.influenceConversionLifeforceFormulaTokens;
        }
    }

    /// <summary>
    /// Returns 0 if the system is not a Colony or otherEmpire lacks the capture-with-influence
    /// ability toward the system's owner. Otherwise it picks a formula by who owns the influence
    /// over the node. If the influencing colony belongs to the system's own empire, the Owner
    /// formula is used. If it belongs to otherEmpire, Friend, Neutral or Foe is chosen from
    /// InfluenceState. Every other case falls back to the None formula.
    /// </summary>
    public float GetInfluenceConversionGain(ColonizedStarSystem colonizedStarSystem, Empire otherEmpire)
    {
        global::Game.Assert(colonizedStarSystem != null && !colonizedStarSystem.Destroyed, "Invalid system");
        if (colonizedStarSystem.State != StarSystemState.Colony)
        {
            return 0f;
        }
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(otherEmpire, colonizedStarSystem.Empire.Index, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
        {
            return 0f;
        }
        // The multiplier stays at 1 when the owner has no foreign-affairs agency or no diplomatic
        // object for otherEmpire. For example, with a multiplier of 1.5 and a Foe formula result
        // of 2, the gain is 3.
        float conversionGainMultiplier = 1f;
        DepartmentOfForeignAffairs agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
        if (agency != null)
        {
            Cyrotor.Unity.Simulation.SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
            if (diplomaticEmpireSimulationObject != null)
            {
                conversionGainMultiplier = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.InfluenceConversionGainMultiplier);
            }
        }
        ColonizedStarSystem systemWhichInfluences = colonizedStarSystem.Node.SystemWhichInfluences;
        if (systemWhichInfluences != null && systemWhichInfluences.State == StarSystemState.Colony)
        {
            int index = systemWhichInfluences.InfluenceOwner.Index;
            if (index == colonizedStarSystem.Empire.Index)
            {
                // The Owner case returns without applying the diplomatic multiplier.
                return this.ComputeInfluenceConversionGain_Owner(colonizedStarSystem);
            }
            if (index == otherEmpire.Index)
            {
                // An InfluenceState not listed here leaves the switch and uses the None formula
                // below.
                switch (colonizedStarSystem.InfluenceState)
                {
                    case ColonizedStarSystem.ColonizedInfluenceState.Owner:
                    case ColonizedStarSystem.ColonizedInfluenceState.OwnerFriend:
                        return this.ComputeInfluenceConversionGain_Friend(colonizedStarSystem, systemWhichInfluences) * conversionGainMultiplier;
                    case ColonizedStarSystem.ColonizedInfluenceState.None:
                        return this.ComputeInfluenceConversionGain_Neutral(colonizedStarSystem, systemWhichInfluences) * conversionGainMultiplier;
                    case ColonizedStarSystem.ColonizedInfluenceState.OwnerFoe:
                        return this.ComputeInfluenceConversionGain_Foe(colonizedStarSystem, systemWhichInfluences) * conversionGainMultiplier;
                }
            }
        }
        return this.ComputeInfluenceConversionGain_None(colonizedStarSystem) * conversionGainMultiplier;
    }

    /// <summary>
    /// Sets lifeforceAmount from the lifeforce formula, with this system registered as System and
    /// the influencing system as SystemWhichInfluences. systemWhichInfluences must not be null
    /// because its SimulationObject is read unconditionally. populationName comes from the
    /// population picked by GetPopulationWithLowestScoreOrHighestCount, or is the literal
    /// Population when the system has no population.
    /// </summary>
    public void GetPopulationConsumptionValues(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences, out float lifeforceAmount, out Cyrotor.StaticString populationName)
    {
        lifeforceAmount = 0f;
        populationName = Cyrotor.StaticString.Empty;
        // Reading the property loads and caches the tokens on first use, so this check also
        // triggers the load.
        global::Game.AssertNotNull(this.InfluenceConversionLifeforceFormulaTokens);
        // The interpreter context is shared with ComputeInfluenceConversionGain, so clearing,
        // registering and executing happen under one lock. Clearing first drops any registrations
        // left from an earlier evaluation.
        lock (this.influenceConversionGainInterpreterContext)
        {
            this.influenceConversionGainInterpreterContext.Clear();
            this.influenceConversionGainInterpreterContext.Register("System", colonizedStarSystem.SimulationObject);
            this.influenceConversionGainInterpreterContext.Register("SystemWhichInfluences", systemWhichInfluences.SimulationObject);
            try
            {
                // If Execute throws, the exception is logged and lifeforceAmount stays 0.
                lifeforceAmount = (float)Cyrotor.Unity.Framework.Interpreter.Execute(this.InfluenceConversionLifeforceFormulaTokens, this.influenceConversionGainInterpreterContext);
            }
            catch (System.Exception ex)
            {
                global::Game.LogException(ex);
            }
        }
        if (colonizedStarSystem.PopulationCount > 0)
        {
            Population populationWithLowestScoreOrHighestCount = DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(colonizedStarSystem, null);
            global::Game.AssertNotNull(populationWithLowestScoreOrHighestCount);
            populationName = populationWithLowestScoreOrHighestCount.AffinityName;
            return;
        }
        populationName = "Population";
    }

    /// <summary>
    /// The None and Owner wrappers pass null as the influencing system, so only the system itself
    /// is registered.
    /// </summary>
    private float ComputeInfluenceConversionGain_None(ColonizedStarSystem colonizedStarSystem)
    {
        return this.ComputeInfluenceConversionGain(colonizedStarSystem, null, this.InfluenceConversionGainNoneFormulaTokens);
    }

    private float ComputeInfluenceConversionGain_Owner(ColonizedStarSystem colonizedStarSystem)
    {
        return this.ComputeInfluenceConversionGain(colonizedStarSystem, null, this.InfluenceConversionGainOwnerFormulaTokens);
    }

    private float ComputeInfluenceConversionGain_Friend(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
    {
        return this.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, this.InfluenceConversionGainFriendFormulaTokens);
    }

    private float ComputeInfluenceConversionGain_Neutral(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
    {
        return this.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, this.InfluenceConversionGainNeutralFormulaTokens);
    }

    private float ComputeInfluenceConversionGain_Foe(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
    {
        return this.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, this.InfluenceConversionGainFoeFormulaTokens);
    }

    /// <summary>
    /// Returns 0 when the tokens are null because the formula failed to load. Otherwise it
    /// evaluates under the shared context's lock, with the system under
    /// InterpreterContext.ContextName and, when given, the influencing system under
    /// SystemWhichInfluences. An exception is logged and yields 0. Returning from inside the lock
    /// still releases it.
    /// </summary>
    private float ComputeInfluenceConversionGain(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences, object[] tokens)
    {
        if (tokens == null)
        {
            return 0f;
        }
        lock (this.influenceConversionGainInterpreterContext)
        {
            this.influenceConversionGainInterpreterContext.Clear();
            this.influenceConversionGainInterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
            if (systemWhichInfluences != null)
            {
                this.influenceConversionGainInterpreterContext.Register("SystemWhichInfluences", systemWhichInfluences.SimulationObject);
            }
            try
            {
                return (float)Cyrotor.Unity.Framework.Interpreter.Execute(tokens, this.influenceConversionGainInterpreterContext);
            }
            catch (System.Exception ex)
            {
                global::Game.LogException(ex);
            }
        }
        return 0f;
    }

    /// <summary>
    /// For each colonized system that is not Lost and whose node is not locked, adds every other
    /// major empire's gain to that empire's stored progress. For example, a progress of 4 with a
    /// gain of 1.5 becomes 5.5, and a gain of 0 leaves the progress unchanged.
    /// PostInfluenceComputation runs once per system, after all empires are processed.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_ComputeInfluenceConversionProgress(string context, string name)
    {
        global::Game.AssertNotNull(this.ColonizedStarSystems);
        foreach (ColonizedStarSystem current in this.ColonizedStarSystems)
        {
            global::Game.AssertNotNull(current);
            global::Game.AssertNotNull(current.Node);
            if (!(current.State == StarSystemState.Lost) && !current.Node.IsLocked)
            {
                for (int i = 0; i < this.majorEmpires.Length; i++)
                {
                    Empire empire = this.majorEmpires[i];
                    // The owning empire is skipped, so a system never gains conversion progress
                    // toward its own empire.
                    if (empire.Index != this.empire.Index)
                    {
                        float influenceConversionProgress = current.GetInfluenceConversionProgress(empire);
                        float influenceConversionGain = this.GetInfluenceConversionGain(current, empire);
                        // An event is raised before the progress update only when the system is
                        // OwnerFoe, more than delayBetweenInfluenceEvents turns have passed since
                        // the last event, and the gain is positive.
                        if (current.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.OwnerFoe && current.TurnsSinceLastInfluenceEvent > this.delayBetweenInfluenceEvents && influenceConversionGain > 0f)
                        {
                            current.NotifyInfluenceConversionEvent(influenceConversionGain);
                        }
                        current.SetInfluenceConversionProgress(empire, influenceConversionProgress + influenceConversionGain);
                    }
                }
                current.PostInfluenceComputation();
            }
        }
        // All the work runs on the first MoveNext, and the enumerator then ends without yielding a
        // value.
        yield break;
    }

    /// <summary>
    /// Calls the ref overload with a fresh dictionary and returns its result. empireGrowthCost is
    /// the sum of the dictionary's values; for example, entries of 2 and 3.5 give 5.5, and an empty
    /// dictionary gives 0.
    /// </summary>
    public float CalculateEnrollCosts(out float influenceCost, out float empireGrowthCost)
    {
        System.Collections.Generic.Dictionary<GameEntityGUID, float> dictionary = new System.Collections.Generic.Dictionary<GameEntityGUID, float>();
        influenceCost = 0f;
        float enrollCost = this.CalculateEnrollCosts(ref influenceCost, ref dictionary);
        empireGrowthCost = 0f;
        foreach (System.Collections.Generic.KeyValuePair<GameEntityGUID, float> keyValuePair in dictionary)
        {
            empireGrowthCost += keyValuePair.Value;
        }
        return enrollCost;
    }
}
