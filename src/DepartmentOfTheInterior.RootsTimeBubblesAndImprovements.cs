/*
 * Tracks an empire's root network, its time bubbles and the creation of its improvements. Roots
 * are kept in a list with at most one entry per node. A depth-first search decides whether a node
 * still links to the home system through neighbours or nearby roots, and the turn-end pass decays
 * roots and cuts off systems that lost that link. Time bubble counts live as empire simulation
 * properties, while the per-definition stock dictionary is rebuilt by LoadTimeBubbles, which must
 * run before AddBubbleToStock. Improvements are registered in the game entity repository when
 * created, and swaps reuse the old GUID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, System.Collections.IEnumerable {
    /// <summary>
    /// Rejects null with an error. Rejects any roots whose node already has a registered entry with
    /// a warning, found by a linear scan, so the same instance added twice is also refused.
    /// Otherwise it appends the roots and raises OnSpaceRootsRegistered with this department as
    /// sender.
    /// </summary>
    public void Register(SpaceRoots instance) {
        if(instance == null) {
            Diagnostics.LogError("Cannot register a null StarSystemRoots");
            return;
        }
        for(int index = 0; index < this.roots.Count; ++index) {
            SpaceRoots spaceRoots = this.roots[index];
            if(spaceRoots.Node == instance.Node) {
                Diagnostics.LogWarning("An StarSystemRoots with this node is already registered");
                return;
            }
        }
        this.roots.Add(instance);
        if(this.OnSpaceRootsRegistered != null) {
            this.OnSpaceRootsRegistered(instance, this);
        }
    }

    /// <summary>
    /// Null is logged. OnSpaceRootsUnRegistered fires only when the instance was actually in the
    /// list, so removing an unknown instance is silent.
    /// </summary>
    public void Unregister(SpaceRoots instance) {
        if(instance == null) {
            Diagnostics.LogError("Cannot unregister a null StarSystemRoots");
        } else {
            bool wasRemoved = this.roots.Remove(instance);
            if(OnSpaceRootsUnRegistered == null || !wasRemoved)
                return;
            OnSpaceRootsUnRegistered(instance, this);
        }
    }

    /// <summary>
    /// Both enumerators walk the live list, so Register or Unregister inside a foreach over this
    /// department throws InvalidOperationException.
    /// </summary>
    public IEnumerator<SpaceRoots> GetEnumerator() {
        return roots.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return roots.GetEnumerator();
    }

    /// <summary>
    /// Only Unfallen-affinity factions, or factions carrying the debug trait, use roots; the
    /// turn-end roots pass exits early for everyone else.
    /// </summary>
    public bool CanUseRoots() {
        return this.empire.Faction.Affinity == FactionTrait.AffinityGameplayUnfallen || this.empire.Faction.HasTrait("Debug_UnfallenTrait");
    }

    /// <summary>
    /// Collects the nodes of other registered roots that are either graph neighbours of node for
    /// this empire or within RootingIsolatedRadius. The bound is inclusive: with radius 5, a
    /// non-adjacent root at distance 5 is included and one at 6 is not. The result follows the
    /// order of the roots list and never contains node itself.
    /// </summary>
    public List<GameNode> GetRootedNeighbours(GameNode node) {
        List<GameNode> rootedNeighbours = new List<GameNode>();
        float rootingIsolatedRadius = empire.RootingIsolatedRadius;
        List<GameNode> gameNodeList = new List<GameNode>();
        node.FillNeighbours(empire, ref gameNodeList);
        for(int index = 0; index < roots.Count; ++index) {
            SpaceRoots spaceRoots = roots[index];
            if(spaceRoots.Node != node && (gameNodeList.Contains(spaceRoots.Node) || (double)node.GetDistance(spaceRoots.Node) <= (double)rootingIsolatedRadius))
                rootedNeighbours.Add(spaceRoots.Node);
        }
        return rootedNeighbours;
    }

    /// <summary>
    /// Each public query starts with an empty visited list, so results never depend on earlier
    /// calls; the radius is read once and shared by every recursion level.
    /// </summary>
    public bool IsNodeConnectedToRootNetwork(GameNode node) {
        float rootingRadius = empire.RootingIsolatedRadius;
        List<GameNode> ignoreNodes = new List<GameNode>();
        return IsNodeConnectedToRootNetwork(node, ref ignoreNodes, rootingRadius);
    }

    /// <summary>
    /// Node counts as connected if it is the home system node, or if some unvisited candidate is
    /// fully rooted by this empire and itself connected. Candidates are its neighbours plus roots
    /// within the radius. ignoreNodes is shared by reference through the recursion, so each node is
    /// expanded at most once per query and cycles terminate.
    /// </summary>
    private bool IsNodeConnectedToRootNetwork(GameNode node, ref List<GameNode> ignoreNodes, float rootingRadius) {
        // The object casts force a reference comparison, bypassing any overloaded equality. The
        // home node succeeds regardless of its own roots.
        if((object)this.HomeSystemNode == (object)node)
            return true;
        List<GameNode> gameNodeList = new List<GameNode>();
        node.FillNeighbours(empire, ref gameNodeList);
        for(int index = 0; index < roots.Count; ++index) {
            GameNode rootNode = roots[index].Node;
            // Roots within the radius bridge gaps between non-adjacent nodes. The Contains checks
            // keep duplicates and already visited nodes out of the candidate list.
            if(rootNode != node && !gameNodeList.Contains(rootNode) && ((double)node.GetDistance(rootNode) <= rootingRadius && !ignoreNodes.Contains(rootNode)))
                gameNodeList.Add(rootNode);
        }
        for(int index = 0; index < gameNodeList.Count; ++index) {
            GameNode gameNode = gameNodeList[index];
            // Marking before recursing means a node that failed once is not tried again through
            // another path in the same query.
            if(!ignoreNodes.Contains(gameNode)) {
                ignoreNodes.Add(gameNode);
                // A node still being rooted, or rooted by another empire, does not carry
                // connectivity even if it is adjacent.
                if(gameNode.Roots.Owner == this.empire && !gameNode.Roots.IsBeingRooted && this.IsNodeConnectedToRootNetwork(gameNode, ref ignoreNodes, rootingRadius))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first roots on node or null; Register keeps at most one per node, so the first
    /// match is the only one.
    /// </summary>
    private SpaceRoots GetRootingEntityAtNode(GameNode node) {
        for(int index = 0; index < roots.Count; ++index) {
            SpaceRoots spaceRoots = roots[index];
            if(spaceRoots.Node == node)
                return spaceRoots;
        }
        return null;
    }

    /// <summary>
    /// Client turn-end coroutine. Decay uses the empire's RootingDecreasePerTurn property, and the
    /// backward loop tolerates entries leaving the roots list meanwhile. Connectivity is checked
    /// only after every root has decayed.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_UpdateRootsDecayAndConnectivity(string context, string name) {
        if(!CanUseRoots())
            yield break;
        float rootingDecreasePerTurn = (float)base.Empire.GetPropertyValue(SimulationProperties.Empire.RootingDecreasePerTurn);
        for(int index = roots.Count - 1; index >= 0; index--)
            roots[index].UpdateRootsDecay(rootingDecreasePerTurn);
        UpdateRootNetworkConnectivity();
    }

    private void UpdateRootNetworkConnectivity() {
        // The ID list is reused each pass, so it holds only this turn's losses.
        lostRootsConnectivitySystemIDs.Clear();
        for(int index = 0; index < roots.Count; ++index) {
            SpaceRoots spaceRoots = roots[index];
            // For each disconnected root: record its node GUID, call OnLostRootsConnectivity, and
            // unbind the colonized system if the roots' owner still holds it. Resetting index
            // rewinds the scan, because one loss can disconnect roots earlier in the list; with
            // the loop increment, checking resumes at index 1.
            if(!IsNodeConnectedToRootNetwork(spaceRoots.Node)) {
                ColonizedStarSystem colonizedStarSystem = spaceRoots.ColonizedStarSystem;
                Empire owner = spaceRoots.Owner;
                lostRootsConnectivitySystemIDs.Add(spaceRoots.Node.GUID);
                spaceRoots.OnLostRootsConnectivity();
                if(colonizedStarSystem != null && colonizedStarSystem.Empire == owner)
                    UnbindStarSystem(colonizedStarSystem);
                index = 0;
            }
        }
        // The event is raised only when at least one system lost connectivity this pass.
        if(lostRootsConnectivitySystemIDs.Count <= 0)
            return;
        IEventService service = Services.GetService<IEventService>();
        service.Notify(new EventLostRootsConnectivity(base.Empire as Empire, lostRootsConnectivitySystemIDs));
    }

    /// <summary>
    /// Rebuilds the roots list from saved node GUIDs. GUIDs with no matching entity are logged and
    /// skipped. Each found node's roots are registered before LoadGame runs, and Register drops a
    /// second entry for the same node.
    /// </summary>
    private void LoadRoots(Game game) {
        if(rootedNodesGuids == null)
            return;
        for(int index = 0; index < rootedNodesGuids.Count; ++index) {
            GameNode gameNode;
            if(!gameEntityRepository.Target.TryGetValue(rootedNodesGuids[index], out gameNode)) {
                Game.LogError("Could not retrieve entity #{0}", new object[1] { (object)rootedNodesGuids[index] });
            } else {
                SpaceRoots spaceRoots = gameNode.Roots;
                Game.AssertNotNull(spaceRoots);
                Register(spaceRoots);
                spaceRoots.LoadGame(game);
            }
        }
        return;
    }

    public event System.Action OnTimeBubbleStockOrCollectionChanged;

    /// <summary>
    /// The wrapper is created once and cached; AsReadOnly returns a view, so it reflects later adds
    /// and removes on timeBubbles.
    /// </summary>
    public ReadOnlyCollection<TimeBubble> TimeBubbles {
        get {
            return this.cachedTimeBubbles ?? (this.cachedTimeBubbles = this.timeBubbles.AsReadOnly());
        }
    }

    /// <summary>
    /// Maps each definition to its count of unplaced bubbles; null until LoadTimeBubbles runs.
    /// </summary>
    public Dictionary<TimeBubbleDefinition, int> TimeBubblesStock { get; private set; }

    /// <summary>
    /// Simulation properties are floats, so values are rounded; Math.Round rounds halves to even,
    /// so 2.5 becomes 2.
    /// </summary>
    public int MaximumTimeBubblesCount {
        get {
            return (int)Math.Round((double)this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumTimeBubblesCount));
        }
    }

    /// <summary>
    /// The setter writes the base value and refreshes the empire, so the getter then sees the
    /// recomputed value, which includes any modifiers. An increment of 2 from a computed 3 stores
    /// base 5.
    /// </summary>
    public int TimeBubblesCount {
        get {
            return (int)Math.Round((double)this.empire.GetPropertyValue(SimulationProperties.Empire.TimeBubblesCount));
        }

        private set {
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TimeBubblesCount, (float)value);
            this.empire.Refresh(false);
        }
    }

    /// <summary>
    /// Increases only through AddBubbleToStock with a positive amount.
    /// </summary>
    public int TotalTimeBubblesBuiltCount {
        get {
            return (int)Math.Round((double)this.empire.GetPropertyValue(SimulationProperties.Empire.TotalTimeBubblesBuiltCount));
        }

        private set {
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TotalTimeBubblesBuiltCount, (float)value);
            this.empire.Refresh(false);
        }
    }

    /// <summary>
    /// Time bubbles belong to the TimeLords affinity or to factions with the trait named by
    /// DebugTimeBubbleVarName.
    /// </summary>
    public bool CanManipulateTimeBubble() {
        return this.empire.Faction.Affinity == FactionTrait.AffinityGameplayTimeLords || this.empire.Faction.HasTrait(DebugTimeBubbleVarName);
    }

    /// <summary>
    /// The stock dictionary and idle counter are reset for every faction, so TimeBubblesStock is
    /// non-null afterwards even when bubbles are unavailable. The registry period is clamped to at
    /// least 1, so the modulo in NotifyUnusedTimeBubble never divides by zero. Saved stock with a
    /// count of zero or less, or an unknown name, is dropped. Loaded bubbles are registered only in
    /// the game entity repository.
    /// </summary>
    public void LoadTimeBubbles() {
        this.TimeBubblesStock = new Dictionary<TimeBubbleDefinition, int>();
        this.notificationTimeBubbleUnusedPeriod = UnityEngine.Mathf.Max(Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(NotificationTimeBubbleUnusedPeriodKey), 1);
        this.turnsSinceTimeBubbleIdle = 0;
        if(!this.CanManipulateTimeBubble())
            return;
        var timeBubbleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<TimeBubbleDefinition>();
        if(timeBubbleStockByName != null) {
            foreach(KeyValuePair<string, int> keyValuePair in this.timeBubbleStockByName) {
                if(keyValuePair.Value > 0) {
                    var timeBubbleDefinition = timeBubbleDatabase.GetValue(keyValuePair.Key);
                    if(timeBubbleDefinition != null)
                        this.TimeBubblesStock.Add(timeBubbleDefinition, keyValuePair.Value);
                }
            }
        }
        for(int index = 0; index < TimeBubbles.Count; ++index) {
            TimeBubbles[index].Load((Empire)base.Empire);
            this.gameEntityRepository.Target.Register(TimeBubbles[index]);
        }
    }

    /// <summary>
    /// Creates or increases the stock entry, then raises TimeBubblesCount by the same amount. A
    /// negative amount lowers both but leaves TotalTimeBubblesBuiltCount untouched. The change
    /// event fires after all counts are updated.
    /// </summary>
    public void AddBubbleToStock(TimeBubbleDefinition definition, int stock = 1) {
        if(!this.TimeBubblesStock.ContainsKey(definition))
            this.TimeBubblesStock.Add(definition, stock);
        else
            this.TimeBubblesStock[definition] += stock;
        this.TimeBubblesCount += stock;
        if(stock > 0)
            this.TotalTimeBubblesBuiltCount += stock;
        if(this.OnTimeBubbleStockOrCollectionChanged == null)
            return;
        this.OnTimeBubbleStockOrCollectionChanged();
    }

    /// <summary>
    /// Builds and loads the bubble, keeps it in the list and both repositories, then notifies the
    /// empire of each colonized system at the node's position. Neither the stock nor
    /// TimeBubblesCount changes here, although DestroyTimeBubble decrements the count.
    /// </summary>
    public void CreateTimeBubble(GameEntityGUID guid, TimeBubbleDefinition definition, GameNode node) {
        TimeBubble bubble = definition.CreateTimeBubble(guid, this.empire, node);
        bubble.Load(this.empire);
        bubble.OnBubbleCreated();
        this.timeBubbles.Add(bubble);
        this.gameEntityRepository.Target.Register((IGameEntity)bubble);
        this.timeBubbleRepositoryService.Target.Register(bubble);
        var serviceProviderColonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        var colonizedStarSystems = serviceProviderColonizedStarSystemService.GetValues(node.NodePosition);
        foreach(var starSystem in colonizedStarSystems) {
            var eventProvider = Services.GetService<IEventService>();
            eventProvider.Notify(new EventTimeBubbleCreated(starSystem.Empire, base.Empire, node, bubble));
        }
        if(this.OnTimeBubbleStockOrCollectionChanged != null)
            this.OnTimeBubbleStockOrCollectionChanged();
        if(bubble.GameNode != null)
            bubble.GameNode.NotifyTimeBubbleChanged();
    }

    public void DestroyTimeBubble(TimeBubble timeBubble) {
        // Ownership is checked by empire index; a bubble owned by another empire is logged and
        // left untouched.
        if(timeBubble.Empire.Index != this.empire.Index) {
            Diagnostics.LogError("Empire {0} does not own time bubble '{1}'", new object[2] { (object)this.empire.Index, (object)timeBubble.Definition.Name });
        } else {
            // The node is captured before teardown so it can still be notified once the bubble is
            // disposed.
            GameNode gameNode = timeBubble.GameNode;
            this.gameEntityRepository.Target.Unregister((IGameEntity)timeBubble);
            this.timeBubbleRepositoryService.Target.Unregister(timeBubble);
            timeBubble.OnBubbleDestroyed();
            timeBubble.Release();
            timeBubble.Dispose();
            // The bubble is removed from the list, and the count drops, only after unregistering,
            // OnBubbleDestroyed, Release and Dispose have run.
            this.timeBubbles.Remove(timeBubble);
            --this.TimeBubblesCount;
            if(this.OnTimeBubbleStockOrCollectionChanged != null)
                this.OnTimeBubbleStockOrCollectionChanged();
            if(gameNode == null)
                return;
            gameNode.NotifyTimeBubbleChanged();
        }
    }

    /// <summary>
    /// Client turn-end coroutine. Each bubble loses one turn, and at zero or below it gets an
    /// expiry event, if the event service is alive, and is destroyed. The loop runs backward
    /// because DestroyTimeBubble removes from the list that TimeBubbles views, which would
    /// otherwise skip the next bubble.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_End_UpdateTimeBubbles(string context, string name) {
        if(!this.CanManipulateTimeBubble())
            yield break;
        for(int index = TimeBubbles.Count - 1; index >= 0; --index) {
            TimeBubble timeBubble = TimeBubbles[index];
            Game.AssertNotNull(timeBubble.GameNode);
            Game.Assert(timeBubble.Empire.Index == base.Empire.Index, "TimeBubble#{0} has an invalid empire index", new object[1] {
      (object) timeBubble.GUID
    });
            --timeBubble.TurnRemaining;
            if(timeBubble.TurnRemaining <= 0) {
                if(this.eventService != null && this.eventService.IsAlive)
                    this.eventService.Target.Notify(new EventTimeBubbleExpired(timeBubble.Empire, timeBubble.Empire, timeBubble.GameNode, timeBubble));
                DestroyTimeBubble(timeBubble);
            }
        }
        NotifyUnusedTimeBubble();
    }

    /// <summary>
    /// While any stock entry is positive, the idle counter rises once per call, and a notification
    /// is sent whenever the counter is a multiple of the period. With period 3, calls see 0, 1, 2,
    /// 3, so the first and fourth calls notify. When no stock is positive the counter resets to 0.
    /// Returns false when not due or when no event service exists.
    /// </summary>
    private bool NotifyUnusedTimeBubble() {
        bool hasNotified = false;
        if(this.CanManipulateTimeBubble()) {
            bool needToNotify = false;
            foreach(KeyValuePair<TimeBubbleDefinition, int> keyValuePair in this.TimeBubblesStock) {
                if(keyValuePair.Value > 0) {
                    needToNotify = true;
                    break;
                }
            }
            if(needToNotify) {
                if(this.turnsSinceTimeBubbleIdle % this.notificationTimeBubbleUnusedPeriod == 0) {
                    IEventService service = Services.GetService<IEventService>();
                    if(service != null) {
                        service.Notify(new EventTimeBubbleUnused(base.Empire));
                        hasNotified = true;
                    }
                }
                ++this.turnsSinceTimeBubbleIdle;
            } else
                this.turnsSinceTimeBubbleIdle = 0;
        }
        return hasNotified;
    }

    /// <summary>
    /// Looks only among active colonized systems at the home node's position. It is null when there
    /// is no home node or the system there is not held.
    /// </summary>
    public ColonizedStarSystem HomeSystem {
        get {
            if(HomeSystemNode == null)
                return (ColonizedStarSystem)null;
            return GetStarSystem(HomeSystemNode.NodePosition);
        }
    }

    public StarSystemNode HomeSystemNode { get; set; }

    public bool AllSystemsSiegeDirty { get; set; }

    /// <summary>
    /// Returns the first active system with this GUID, then searches lost systems only when asked.
    /// The lists and their entries are asserted non-null.
    /// </summary>
    public ColonizedStarSystem GetStarSystem(GameEntityGUID guid, bool searchInLostSystems = false) {
        Game.AssertNotNull((object)this.starSystems);
        for(int index = 0; index < this.starSystems.Count; ++index) {
            ColonizedStarSystem colonizedStarSystem = this.starSystems[index];
            Game.AssertNotNull((object)colonizedStarSystem);
            if(colonizedStarSystem.GUID == guid)
                return colonizedStarSystem;
        }
        if(searchInLostSystems) {
            Game.AssertNotNull((object)this.starSystemsLost);
            for(int index = 0; index < this.starSystemsLost.Count; ++index) {
                ColonizedStarSystem starSystemLost = this.starSystemsLost[index];
                Game.AssertNotNull((object)starSystemLost);
                if(starSystemLost.GUID == guid)
                    return starSystemLost;
            }
        }
        return (ColonizedStarSystem)null;
    }

    /// <summary>
    /// Same lookup by position; the lost-system search delegates to GetLostStarSystem.
    /// </summary>
    public ColonizedStarSystem GetStarSystem(NodePosition position, bool searchInLostSystems = false) {
        Game.AssertNotNull((object)this.starSystems);
        for(int index = 0; index < this.starSystems.Count; ++index) {
            ColonizedStarSystem starSystem = this.starSystems[index];
            Game.AssertNotNull((object)starSystem);
            if(starSystem.NodePosition == position)
                return starSystem;
        }
        if(searchInLostSystems)
            return this.GetLostStarSystem(position);
        return (ColonizedStarSystem)null;
    }

    public ColonizedStarSystem GetLostStarSystem(NodePosition position) {
        Game.AssertNotNull((object)this.starSystemsLost);
        for(int index = 0; index < this.starSystemsLost.Count; ++index) {
            ColonizedStarSystem starSystemLost = this.starSystemsLost[index];
            Game.AssertNotNull((object)starSystemLost);
            if(starSystemLost.NodePosition == position)
                return starSystemLost;
        }
        return (ColonizedStarSystem)null;
    }

    /// <summary>
    /// The replacement keeps the old GUID, and AddStarSystemImprovement runs with creation left
    /// true. Temporary effects and eternal registration therefore apply to the new improvement.
    /// </summary>
    public void SwapStarSystemImprovement(ColonizedStarSystem starSystem, StarSystemImprovement previousStarsystemImprovement, IConstructible newStarSystemConstructible) {
        GameEntityGUID guidEntity = previousStarsystemImprovement.GUID;
        starSystem.RemoveStarSystemImprovement(previousStarsystemImprovement, true);
        var starSystemImprovement = this.CreateStarSystemImprovement(newStarSystemConstructible, guidEntity, starSystem);
        this.AddStarSystemImprovement(starSystem, starSystemImprovement);
    }

    /// <summary>
    /// RemovePlanetImprovement unregisters the old entity before CreatePlanetImprovement registers
    /// the replacement under the same GUID, so this order must hold.
    /// </summary>
    public void SwapPlanetImprovement(ColonizedPlanet planet, PlanetImprovement previousPlanetImprovement, IConstructible newPlanetConstructible) {
        GameEntityGUID guidEntity = previousPlanetImprovement.GUID;
        this.RemovePlanetImprovement(planet, previousPlanetImprovement);
        var planetImprovement = this.CreatePlanetImprovement(newPlanetConstructible, guidEntity);
        this.AddPlanetImprovement(planet, planetImprovement);
    }

    /// <summary>
    /// Expects a StarSystemImprovementDefinition. Descriptors are added in order: ClassImprovement,
    /// the subcategory descriptor, then the definition's non-null descriptors. ProductionCost sums
    /// only the bonus-adjusted SystemProduction costs, resolved against the star system. Costs of
    /// 100 SystemProduction and 20 of another resource contribute only the adjusted 100, and no
    /// costs gives 0.
    /// </summary>
    public StarSystemImprovement CreateStarSystemImprovement(IConstructible constructibleElement, GameEntityGUID starSystemImprovementGUID, ColonizedStarSystem colonizedStarSystem) {
        StarSystemImprovementDefinition definition = constructibleElement as StarSystemImprovementDefinition;
        StarSystemImprovement starSystemImprovement = new StarSystemImprovement(starSystemImprovementGUID, definition);
        this.gameEntityRepository.Target.Register((IGameEntity)starSystemImprovement);
        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>();
        if(database != null) {
            SimulationDescriptor classDescriptor = (SimulationDescriptor)null;
            if(database.TryGetValue((StaticString)"ClassImprovement", out classDescriptor))
                starSystemImprovement.AddDescriptor(classDescriptor);
            SimulationDescriptor subCategoryDescriptor = (SimulationDescriptor)null;
            if(database.TryGetValue(starSystemImprovement.StarSystemImprovementDefinition.SubCategory, out subCategoryDescriptor))
                starSystemImprovement.AddDescriptor(subCategoryDescriptor);
        }
        for(int index = 0; index < definition.Descriptors.Length; ++index) {
            SimulationDescriptor descriptor = definition.Descriptors[index];
            if(descriptor != null)
                starSystemImprovement.AddDescriptor(descriptor);
        }
        ICostResolutionContext context = (ICostResolutionContext)colonizedStarSystem;
        float productionCost = 0.0f;
        if(definition.Costs != null) {
            foreach(ICost resourceQuantity in definition.Costs) {
                if(resourceQuantity.ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                    productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, (ICostProvider)definition, resourceQuantity);
            }
        }
        starSystemImprovement.SetPropertyBaseValue((StaticString)"ProductionCost", productionCost);
        return starSystemImprovement;
    }

    /// <summary>
    /// Unique tags are added even when loading. With creation false the method stops early, so
    /// loading does not restart temporary effects or register eternal improvements again.
    /// </summary>
    public void AddStarSystemImprovement(ColonizedStarSystem colonizedStarSystem, StarSystemImprovement starSystemImprovement, bool creation = true) {
        colonizedStarSystem.AddStarSystemImprovement(starSystemImprovement);
        colonizedStarSystem.Refresh(false);
        if(starSystemImprovement.StarSystemImprovementDefinition.HasUniqueTags && this.uniques != null && this.uniques.SimulationObject != null)
            this.uniques.SimulationObject.Tags.AddTag(starSystemImprovement.StarSystemImprovementDefinition.UniqueTags);
        if(!creation)
            return;
        if(starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects != null) {
            DepartmentOfDevelopment agency = base.Empire.GetAgency<DepartmentOfDevelopment>();
            if(agency == null)
                Diagnostics.LogError("Empire {0} cannot apply the temporary effects of improvement {1} as it has no DepartmentOfDevelopment", new object[2] { (object)this.empire.Index, (object)starSystemImprovement.Name });
            else
                for(int index = 0; index < starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects.Length; ++index)
                    agency.StartTemporaryEffect(starSystemImprovement.StarSystemImprovementDefinition.TemporaryEffects[index], (SimulationObjectWrapper)colonizedStarSystem);
        }
        if(!starSystemImprovement.IsEternal)
            return;
        // Eternal improvements require a live eternal service.
        Game.Assert(this.eternalService != null && this.eternalService.IsAlive);
        this.eternalService.Target.RegisterEternalImprovement(starSystemImprovement);
    }

    /// <summary>
    /// Expects a Recipe. Unlike star system improvements, only the ClassImprovement descriptor is
    /// looked up, and no production cost is set.
    /// </summary>
    public RecipeImprovement CreateRecipeImprovement(IConstructible constructibleElement, GameEntityGUID recipeImprovementGUID) {
        var definition = constructibleElement as Recipe;
        var recipeImprovement = new RecipeImprovement(recipeImprovementGUID, definition);
        gameEntityRepository.Target.Register(recipeImprovement);
        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>();
        if(database != null) {
            SimulationDescriptor classDescriptor = (SimulationDescriptor)null;
            if(database.TryGetValue((StaticString)"ClassImprovement", out classDescriptor))
                recipeImprovement.AddDescriptor(classDescriptor);
        }
        foreach(SimulationDescriptor simulationDescriptor in recipeImprovement.GetDescriptors())
            recipeImprovement.AddDescriptor(simulationDescriptor);
        return recipeImprovement;
    }

    /// <summary>
    /// Posts the order immediately when the last client state is main, finished or launched-ready.
    /// Otherwise the system GUID is queued in pendingAutoUpgrades. Requires a server player
    /// controller and a live end-turn service.
    /// </summary>
    public void ServerUpdateAutoImprovements(ColonizedStarSystem colonizedStarSystem) {
        Game.AssertNotNull(this.empire.PlayerControllers.Server);
        Game.AssertNotNull(this.endTurnService);
        IEndTurnControl target = this.endTurnService.Target as IEndTurnControl;
        Game.AssertNotNull(target);
        if(target.LastGameClientState is GameClientState_Turn_Main || target.LastGameClientState is GameClientState_Turn_Finished || target.LastGameClientState is GameClientState_GameLaunchedAndReady) {
            var order = (Cyrotor.Unity.Game.Orders.Order)new OrderUpdateAutoImprovements(colonizedStarSystem.GUID);
            this.empire.PlayerControllers.Server.PostOrder(order);
        } else
            this.pendingAutoUpgrades.Add(colonizedStarSystem.GUID);
    }

    public void AddRecipeImprovement(ColonizedStarSystem starSystem, RecipeImprovement recipeImprovement) {
        starSystem.AddRecipeImprovement(recipeImprovement, false);
    }

    /// <summary>
    /// Expects a PlanetImprovementDefinition. It gets ClassImprovement plus the definition's
    /// non-null descriptors, with no subcategory descriptor and no production cost.
    /// </summary>
    public PlanetImprovement CreatePlanetImprovement(IConstructible constructibleElement, GameEntityGUID planetImprovementGUID) {
        PlanetImprovementDefinition definition = constructibleElement as PlanetImprovementDefinition;
        PlanetImprovement planetImprovement = new PlanetImprovement(planetImprovementGUID, definition);
        this.gameEntityRepository.Target.Register((IGameEntity)planetImprovement);
        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>();
        if(database != null) {
            SimulationDescriptor classDescriptor = (SimulationDescriptor)null;
            if(database.TryGetValue((StaticString)"ClassImprovement", out classDescriptor))
                planetImprovement.AddDescriptor(classDescriptor);
        }
        for(int index = 0; index < definition.Descriptors.Length; ++index) {
            SimulationDescriptor descriptor = definition.Descriptors[index];
            if(descriptor != null)
                planetImprovement.AddDescriptor(descriptor);
        }
        return planetImprovement;
    }

    /// <summary>
    /// The entity is unregistered before removal is attempted, so it leaves the repository even
    /// when the planet reports false.
    /// </summary>
    public bool RemovePlanetImprovement(ColonizedPlanet planet, PlanetImprovement planetImprovement) {
        this.gameEntityRepository.Target.Unregister((IGameEntity)planetImprovement);
        return planet.RemovePlanetImprovement(planetImprovement, true);
    }

    public void AddPlanetImprovement(ColonizedPlanet planet, PlanetImprovement planetImprovement) {
        planet.AddPlanetImprovement(planetImprovement);
    }
}
