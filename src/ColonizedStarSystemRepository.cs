/*
 * Keeps every colonized star system in one store keyed by node position, where one node can hold
 * systems of several empires, and answers queries by position, owner, GUID and graph
 * neighbourhood, decides where outposts may be settled, and computes which system influences each
 * galaxy node. BindServices reads the influence falloff setting and publishes the services. Load
 * hooks the deserialized systems' events, and LoadGame collects per-empire agencies and subscribes
 * to treasury and diplomacy changes. UpdateInfluence first snapshots each system's radius into
 * LastInfluenceValue, then uses those snapshots to pick each node's strongest influencer, counts
 * influenced systems per empire and raises InfluenceUpdated. Register, Unregister and the
 * subscribed agency events all rerun that full pass. The server-side methods post orders rather
 * than changing ownership or state directly.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;
#endregion

public class ColonizedStarSystemRepository : GameAncillary, IInfluenceService, IColonizedStarSystemRepositoryService, IColonizedStarSystemRepositoryControl, IService, IRepositoryService<ColonizedStarSystem>, IEnumerable<ColonizedStarSystem>, IEnumerable
{
    #region Nested types
    /// <summary>
    /// Selects how GetPropertyValue resolves a property; only ReferenceValue and NeutralValue have
    /// a switch case, so HigherValue and LowerValue reach the ArgumentOutOfRangeException at the
    /// end.
    /// </summary>
    public enum GetPropertyMethod
    {
        /// <summary>
        /// Reads from the reference empire's own system at the position, and falls back to
        /// NeutralValue when that empire has no system there.
        /// </summary>
        ReferenceValue,
        /// <summary>
        /// Reads from the star system node's own simulation object, whoever owns systems on it.
        /// </summary>
        NeutralValue,
        HigherValue,
        LowerValue
    }
    #endregion

    /// <summary>
    /// The only persisted state; each key maps to a list because rival empires can hold outposts on
    /// the same node. The flat list, the counters and the agency references are all derived from
    /// this or rebuilt on load.
    /// </summary>
    private readonly MultiMap<NodePosition, ColonizedStarSystem> colonizedStarSystems = new MultiMap<NodePosition, ColonizedStarSystem>();
    /// <summary>
    /// Read from the runtime registry in BindServices; its sign selects which formula produces
    /// InfluenceStrenghtPower.
    /// </summary>
    private float influenceStrenghtAttenuationFactor;
    /// <summary>
    /// Flat copy of all systems, built lazily on first StarSystemsList access and afterwards kept
    /// in step only by Register and Unregister.
    /// </summary>
    private List<ColonizedStarSystem> starSystemsList;
    /// <summary>
    /// Per-empire scratch counters for UpdateInfluence, allocated on first use and zeroed again at
    /// the end of every pass.
    /// </summary>
    private int[] influencedSystemsCount;
    /// <summary>
    /// Holds positions in departmentOfDefenseReferences, not empire indexes, of departments where
    /// at least one fleet reported an influence refresh; rebuilt each pass and handed out through
    /// InfluenceUpdated.
    /// </summary>
    private List<int> fleetsInfluenceEmpireCache = new List<int>();
    /// <summary>
    /// Shared scratch buffer for GetNeighboursAndCloseSystems, guarded by a lock on itself and
    /// emptied before that method returns.
    /// </summary>
    private readonly List<ColonizedStarSystem> systemsListCache = new List<ColonizedStarSystem>();
    private Cyrotor.WeakReference<IPositioningService> positioningService;
    /// <summary>
    /// Holds only empires that have a DepartmentOfDefense, so array positions need not match empire
    /// indexes.
    /// </summary>
    private Cyrotor.WeakReference<DepartmentOfDefense>[] departmentOfDefenseReferences;
    /// <summary>
    /// Sized to MajorEmpiresCount and filled at the empire's index for major empires only;
    /// TryGetInfluence reads it by the roots owner's index.
    /// </summary>
    private DepartmentOfTheInterior[] departmentOfTheInteriors;

    public ColonizedStarSystemRepository()
    {
    }

    #region ISerializable implementation
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Only the multimap is written; caches, counters and agency references are rebuilt through
        // Load, LoadGame or lazy access.
        serializer.SerializeElement<MultiMap<NodePosition, ColonizedStarSystem>>("ColonizedStarSystems", this.colonizedStarSystems);
    }
    #endregion

    /// <summary>
    /// Raised at the end of every UpdateInfluence, carrying the fleet cache positions.
    /// </summary>
    public event EventHandler<InfluenceUpdatedEventArgs> InfluenceUpdated;

    /// <summary>
    /// Raised by Register and Unregister just before the influence recomputation.
    /// </summary>
    public event CollectionChangeEventHandler OnColonizedStarSystemCollectionChanged;

    /// <summary>
    /// Re-raised from any stored system's visibility change, with the repository as sender.
    /// </summary>
    public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnColonizedStarSystemVisibilityChanged;

    public event EventHandler<StarSystemStateChangedEventArgs> OnColonizedStarSystemStateChanged;

    /// <summary>
    /// Exponent of the distance falloff in TryGetInfluence. Factor 0 gives 1, a linear falloff;
    /// factor 0.5 gives 1.5; factor -1 gives 1 / (1 - (-1)) = 0.5. The result is therefore always
    /// positive.
    /// </summary>
    public float InfluenceStrenghtPower { get; private set; }

    /// <summary>
    /// Returns the live store itself, not a copy; changes made through it skip the event hookup,
    /// the StarSystemsList update and the influence refresh that Register and Unregister perform.
    /// </summary>
    public MultiMap<NodePosition, ColonizedStarSystem> Unsafe_ColonizedStarSystems
    {
        get
        {
            return this.colonizedStarSystems;
        }
    }

    #region IDependencyService implementation
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        // The positioning service is kept as a weak reference and read through Target by
        // CanSettleOutpost, GetPropertyValue and NodeHasPortal.
        yield return this.BindService<IPositioningService>(delegate(Cyrotor.WeakReference<IPositioningService> s)
        {
            this.positioningService = s;
        });

        // A missing registry entry gives 0, which makes the falloff linear.
        this.influenceStrenghtAttenuationFactor = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(new StaticString("Gameplay/Empire/InfluenceStrenghtAttenuationFactor"), 0f);
        // For factor >= 0 the power is 1 + f; for negative f it is 1 / (1 - f), which stays
        // between 0 and 1, so the exponent never reaches zero or goes negative.
        this.InfluenceStrenghtPower = this.influenceStrenghtAttenuationFactor >= 0f ? 1f + this.influenceStrenghtAttenuationFactor : 1f / (1f - this.influenceStrenghtAttenuationFactor);

        Game.AssertNotNull(serviceContainer);
        // Both interfaces are published only after InfluenceStrenghtPower is set, so consumers see
        // the configured value.
        serviceContainer.AddService<IColonizedStarSystemRepositoryService>(this);
        serviceContainer.AddService<IInfluenceService>(this);
    }

    public override IEnumerator Load(Archive archive)
    {
        yield return base.Load(archive);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // Deserialized systems never pass through Register, so their event handlers are attached
        // here, and they are added to the global entity repository unless it already holds their
        // GUID. No collection-changed event and no influence pass run at this point.
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            colonizedStarSystem.Load();
            colonizedStarSystem.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystem_OnVisibilityLayerChanged);
            colonizedStarSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_StateChanged);
            if (false == gameEntityRepositoryService.Contains(colonizedStarSystem.GUID))
            {
                gameEntityRepositoryService.Register(colonizedStarSystem);
            }
        }
    }

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        List<Cyrotor.WeakReference<DepartmentOfDefense>> departmentOfDefenseList = new List<Cyrotor.WeakReference<DepartmentOfDefense>>();
        // Indexed by empire index, but only major empires get an entry.
        this.departmentOfTheInteriors = new DepartmentOfTheInterior[game.MajorEmpiresCount];
        // For each empire this keeps a weak reference to its defense department for fleet
        // influence refreshes and subscribes to treasury and diplomacy changes, both of which
        // rerun UpdateInfluence. Releasing removes those subscriptions again.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
            if (departmentOfDefense != null)
            {
                departmentOfDefenseList.Add(new Cyrotor.WeakReference<DepartmentOfDefense>(departmentOfDefense));
            }
            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfTheTreasury != null)
            {
                departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null)
            {
                departmentOfForeignAffairs.DiplomaticRelationStateChange += new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
            }
            if (empire is MajorEmpire)
            {
                this.departmentOfTheInteriors[i] = empire.GetAgency<DepartmentOfTheInterior>();
            }
        }
        // Fixed for the rest of the session; UpdateInfluence skips entries whose target is no
        // longer alive.
        this.departmentOfDefenseReferences = departmentOfDefenseList.ToArray();
        // Systems receive the game only after the agency references and subscriptions above are in
        // place.
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            colonizedStarSystem.LoadGame(game);
        }
        Galaxy galaxy = this.Game.Galaxy;
        // Rebuilds every star system node's traitor set from the loaded systems, because that set
        // is not restored from this repository's data.
        foreach (StarSystemNode starSystemNode in galaxy.StarSystemNodes)
        {
            this.RefreshTraitors(starSystemNode);
        }
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        // After this, the methods that read positioningService.Target must not be called.
        this.positioningService = null;
        Game.AssertNotNull(serviceContainer);
        serviceContainer.RemoveService<IColonizedStarSystemRepositoryService>();
        serviceContainer.RemoveService<IInfluenceService>();
        base.UnbindServices(serviceContainer);
    }

    public override void PreRelease()
    {
        base.PreRelease();
        // Runs in two phases. First each system is unhooked, released and removed from its
        // position list; the list is walked backwards so RemoveAt does not shift entries not yet
        // visited. Dispose runs only after every system has been released and removed.
        List<ColonizedStarSystem> releasedSystems = new List<ColonizedStarSystem>();
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> keyValuePair in this.colonizedStarSystems)
        {
            List<ColonizedStarSystem> systemsAtPosition = keyValuePair.Value;
            for (int i = systemsAtPosition.Count - 1; i > -1; i--)
            {
                ColonizedStarSystem colonizedStarSystem = systemsAtPosition[i];
                colonizedStarSystem.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystem_OnVisibilityLayerChanged);
                colonizedStarSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_StateChanged);
                colonizedStarSystem.Release();
                releasedSystems.Add(colonizedStarSystem);
                systemsAtPosition.RemoveAt(i);
            }
        }
        int j = 0;
        int count = releasedSystems.Count;
        while (j < count)
        {
            releasedSystems[j].Dispose();
            j++;
        }
        releasedSystems.Clear();
        // The per-position lists are already empty; this drops the keys themselves.
        this.colonizedStarSystems.Clear();
    }
    #endregion

    #region IColonizedStarSystemRepositoryService implementation
    /// <summary>
    /// Returns the stored list itself, so changing it changes the repository. Returns null, not an
    /// empty list, when the position has no entry.
    /// </summary>
    public List<ColonizedStarSystem> GetValuesAsAList(NodePosition position)
    {
        List<ColonizedStarSystem> result;
        if (this.colonizedStarSystems.TryGetValue(position, out result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// A position with no entry yields an empty sequence rather than null. Indexing instead of
    /// using the list enumerator means a change to the list during iteration does not throw.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetValues(NodePosition position)
    {
        List<ColonizedStarSystem> colonizedStarSystems;
        if (false == this.colonizedStarSystems.TryGetValue(position, out colonizedStarSystems))
        {
            yield break;
        }
        int index = 0;
        while (index < colonizedStarSystems.Count)
        {
            yield return colonizedStarSystems[index];
            index++;
        }
        yield break;
    }

    /// <summary>
    /// Flattens every position's list in the multimap's enumeration order, lazily.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetValues()
    {
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> keyValuePairs in this.colonizedStarSystems)
        {
            for (int index = 0; index < keyValuePairs.Value.Count; index++)
            {
                yield return keyValuePairs.Value[index];
            }
        }
        yield break;
    }

    /// <summary>
    /// Built from the map on first access; later additions and removals reach it only through
    /// Register and Unregister.
    /// </summary>
    public List<ColonizedStarSystem> StarSystemsList
    {
        get
        {
            if (this.starSystemsList == null)
            {
                this.starSystemsList = new List<ColonizedStarSystem>();
                foreach(ColonizedStarSystem colonizedStarSystem in this.GetValues())
                {
                    this.starSystemsList.Add(colonizedStarSystem);
                }
            }
            return this.starSystemsList;
        }
    }

    /// <summary>
    /// The empire must be non-null, since its Index is read directly.
    /// </summary>
    public ColonizedStarSystem GetValue(Empire empire, NodePosition position)
    {
        return this.GetValue(empire.Index, position);
    }

    /// <summary>
    /// Returns the first system at the position whose owner index matches. Every system stored
    /// there must have a non-null Empire, because Empire.Index is read without a check.
    /// </summary>
    public ColonizedStarSystem GetValue(int empireIndex, NodePosition position)
    {
        List<ColonizedStarSystem> colonizedStarSystems;
        if (false == this.colonizedStarSystems.TryGetValue(position, out colonizedStarSystems))
        {
            return null;
        }
        for (int i = 0; i < colonizedStarSystems.Count; i++)
        {
            if (colonizedStarSystems[i].Empire.Index == empireIndex)
            {
                return colonizedStarSystems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan over every stored system; returns null when no GUID matches.
    /// </summary>
    public ColonizedStarSystem GetValue(GameEntityGUID guid)
    {
        IEnumerable<ColonizedStarSystem> starSystems = this.GetValues();
        foreach (ColonizedStarSystem starSystem in starSystems)
        {
            if (starSystem.GUID == guid)
            {
                return starSystem;
            }
        }
        return null;
    }

    /// <summary>
    /// Each link is walked to its far end, whichever extremity that is. Systems there without an
    /// owner are skipped, and across a wormhole link so are systems whose owner lacks wormhole
    /// technology. Nothing removes duplicates, so a node reached by two links yields its systems
    /// twice.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetNeighbours(GameNode gameNode)
    {
        for (int i = 0; i < gameNode.Links.Count; i++)
        {
            Link link = gameNode.Links[i];
            GameNode neighbouringNode = (link.ExtremityNode1 == gameNode) ? link.ExtremityNode2 : link.ExtremityNode1;
            foreach (ColonizedStarSystem colonizedStarSystem in this.GetValues(neighbouringNode.NodePosition))
            {
                Empire empire = colonizedStarSystem.Empire;
                if (empire == null)
                {
                    continue;
                }
                if (link is WormholeLink && false == empire.HasWormholeTechnology)
                {
                    continue;
                }
                yield return colonizedStarSystem;
            }
        }
        yield break;
    }

    public IEnumerable<ColonizedStarSystem> GetNeighboursAndCloseSystems(GameNode gameNode)
    {
        // The lock protects the shared scratch list; the result is copied to an array before the
        // list is cleared, so the caller's result is unaffected by later calls.
        lock (this.systemsListCache)
        {
            // Direct neighbours are taken as GetNeighbours returns them, without the state,
            // visibility and radius filters applied to the other candidates below.
            this.systemsListCache.AddRange(this.GetNeighbours(gameNode));
            foreach(ColonizedStarSystem colonizedStarSystem in this)
            {
                if (colonizedStarSystem.Node == gameNode)
                {
                    continue;
                }

                if (colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.Destroyed || colonizedStarSystem.Empire == null)
                {
                    continue;
                }

                // The visibility checked is the candidate owner's view of the queried node.
                if (gameNode.Visibility[colonizedStarSystem.Empire] < EntityVisibility.Layer.Visible)
                {
                    continue;
                }

                // The radius is the candidate system's own NeighbourRadius, so systems with
                // different radii reach different distances.
                if (gameNode.GetDistance(colonizedStarSystem.Node) > colonizedStarSystem.NeighbourRadius)
                {
                    continue;
                }

                // Skips systems already added as direct neighbours; Contains is a linear search.
                if (this.systemsListCache.Contains(colonizedStarSystem))
                {
                    continue;
                }

                this.systemsListCache.Add(colonizedStarSystem);
            }
            ColonizedStarSystem[] resultArray = this.systemsListCache.ToArray();
            this.systemsListCache.Clear();
            return resultArray;
        }
    }

    /// <summary>
    /// Breadth-first search in rings: pass i examines the nodes at graph distance i-1 from start,
    /// so distances 0 through maxIterations are scanned. A major-empire colony found closer than
    /// distance minIterations-1 empties the list and stops the search. Otherwise every distinct
    /// major empire with a colony at distance minIterations-1 through maxIterations is appended.
    /// Example with min 2 and max 3: a major colony on start itself (pass 1) clears the list, while
    /// one two links away (pass 3) is added.
    /// </summary>
    public void FillMajorNeighbours(GameNode start, int minIterations, int maxIterations, List<Empire> neighbours)
    {
        if (minIterations > maxIterations)
        {
            // Leaves the caller's list untouched.
            return;
        }

        List<GameNode> startGameNodes = new List<GameNode>();
        List<GameNode> nextGameNodes = new List<GameNode>();
        startGameNodes.Add(start);
        // Records positions when they are queued, so no node is scanned twice even when reachable
        // by several paths.
        List<NodePosition> visitedNodePositions = new List<NodePosition>();
        visitedNodePositions.Add(start.NodePosition);
        for (int i = 1; i <= maxIterations + 1; i++)
        {
            for (int j = 0; j < startGameNodes.Count; j++)
            {
                // The extra final pass only scans nodes already queued and does not expand past
                // maxIterations.
                if (i < maxIterations + 1)
                {
                    foreach (GameNode gameNode in startGameNodes[j].GetNeighbours(false, 0))
                    {
                        if (visitedNodePositions.Contains(gameNode.NodePosition))
                        {
                            continue;
                        }
                        visitedNodePositions.Add(gameNode.NodePosition);
                        nextGameNodes.Add(gameNode);
                    }
                }
                List<ColonizedStarSystem> starSystemX;
                if (this.colonizedStarSystems.TryGetValue(startGameNodes[j].NodePosition, out starSystemX))
                {
                    for (int k = 0; k < starSystemX.Count; k++)
                    {
                        ColonizedStarSystem starSystem = starSystemX[k];
                        if (starSystem.State != StarSystemState.Colony)
                        {
                            continue;
                        }
                        if (false == (starSystem.Empire is MajorEmpire))
                        {
                            continue;
                        }
                        if (i < minIterations)
                        {
                            // Also discards anything the caller placed in the list beforehand.
                            neighbours.Clear();
                            return;
                        }
                        if (false == neighbours.Contains(starSystem.Empire))
                        {
                            neighbours.Add(starSystem.Empire);
                        }
                    }
                }
            }
            // Swaps the two buffers and empties the one that becomes the next frontier, so no new
            // lists are allocated per ring.
            List<GameNode> gameNodes = startGameNodes;
            startGameNodes = nextGameNodes;
            nextGameNodes = gameNodes;
            nextGameNodes.Clear();
        }
    }

    /// <summary>
    /// Finds only a Colony-state system; outposts and other states at the node are ignored.
    /// </summary>
    public bool TryGetColony(NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        List<ColonizedStarSystem> colonizedStarSystems = this.GetValuesAsAList(position);
        if (colonizedStarSystems != null)
        {
            for (int i = 0; i < colonizedStarSystems.Count; i++)
            {
                if (colonizedStarSystems[i].State == StarSystemState.Colony)
                {
                    colonizedStarSystem = colonizedStarSystems[i];
                    return true;
                }
            }
        }
        colonizedStarSystem = null;
        return false;
    }

    /// <summary>
    /// Any system in a state other than Lost or Ghost counts, so a lone outpost makes the node
    /// colonized.
    /// </summary>
    public bool IsColonized(NodePosition nodePosition)
    {
        List<ColonizedStarSystem> colonizedStarSystems;
        if (this.colonizedStarSystems.TryGetValue(nodePosition, out colonizedStarSystems))
        {
            for (int i = 0; i < colonizedStarSystems.Count; i++)
            {
                var system = colonizedStarSystems[i];

                if (system.State != StarSystemState.Lost && system.State != StarSystemState.Ghost)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True for any stored system regardless of state, including Lost ones.
    /// </summary>
    public bool HasSystems(NodePosition position)
    {
        List<ColonizedStarSystem> colonizedStarSystems;
        return this.colonizedStarSystems.TryGetValue(position, out colonizedStarSystems) && colonizedStarSystems.Count > 0;
    }

    public bool TryGetValue(Empire empire, NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        colonizedStarSystem = this.GetValue(empire, position);
        return false == (colonizedStarSystem == null);
    }

    public bool TryGetValue(int empireIndex, NodePosition position, out ColonizedStarSystem colonizedStarSystem)
    {
        colonizedStarSystem = this.GetValue(empireIndex, position);
        return false == (colonizedStarSystem == null);
    }

    /// <summary>
    /// Checks run in this order: the node must be a star system with planets that the empire can
    /// see; an empty node is settleable; any Colony at the node blocks every empire; and an Outpost
    /// of the same empire blocks that empire only. Other empires' outposts do not block, so several
    /// empires can compete with outposts on one node.
    /// </summary>
    public bool CanSettleOutpost(Empire empire, NodePosition position, List<FailureInfo> failureInfos = null)
    {
        GameNode node = this.positioningService.Target.GetGameNode(position);
        StarSystemNode starSystemNode = node as StarSystemNode;
        if (starSystemNode == null || starSystemNode.Planets.Count == 0 || false == starSystemNode.PlanetsVisibility[empire.Index])
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return false;
        }

        IEnumerable<ColonizedStarSystem> colonizedStarSystems = this.GetValues(position);
        // Any() starts the lazy iterator; an absent position produces an empty sequence and so
        // returns true.
        if (colonizedStarSystems == null || false == colonizedStarSystems.Any())
        {
            return true;
        }

        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            if (colonizedStarSystem.State == StarSystemState.Colony)
            {
                FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                return false;
            }
            if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.Empire == empire)
            {
                FailureInfo.Add(FailureFlags.MaximumOnePlanetPerOutpost, failureInfos);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the planet's star system position rules first, then whether the planet itself is
    /// colonizable for this empire; failure reasons from both checks go into the same list.
    /// </summary>
    public bool CanSettleOutpost(Empire empire, Planet planet, List<FailureInfo> failureInfos = null)
    {
        if (planet == null)
        {
            throw new ArgumentNullException("planet");
        }
        if (false == this.CanSettleOutpost(empire, planet.StarSystemNode.NodePosition, failureInfos))
        {
            return false;
        }
        if (false == planet.IsColonizable(empire, failureInfos))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// stockValue stays 0 when the empire has no system at the position. Otherwise the owner's
    /// treasury reads the stock and decides the result.
    /// </summary>
    public bool TryGetResourceStockValue(Empire referenceEmpire, NodePosition position, StaticString resourceName, out float stockValue, bool silent = false)
    {
        stockValue = 0f;
        ColonizedStarSystem target = this.GetValue(referenceEmpire, position);
        if (target == null)
        {
            return false;
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = target.Empire.GetAgency<DepartmentOfTheTreasury>();
        return departmentOfTheTreasury.TryGetResourceStockValue(target, resourceName, out stockValue, silent);
    }

    /// <summary>
    /// An empty or null property name throws explicitly. ReferenceValue falls back to the
    /// NeutralValue path by calling itself, so a missing system never throws here.
    /// </summary>
    public float GetPropertyValue(Empire referenceEmpire, NodePosition position, StaticString propertyName, GetPropertyMethod method = GetPropertyMethod.ReferenceValue)
    {
        if (StaticString.IsNullOrEmpty(propertyName))
        {
            throw new NullReferenceException("propertyName");
        }
        ColonizedStarSystem colonizedStarSystem = this.GetValue(referenceEmpire, position);
        switch (method)
        {
            case GetPropertyMethod.ReferenceValue:
                if (colonizedStarSystem != null)
                {
                    return colonizedStarSystem.GetPropertyValue(propertyName);
                }
                return this.GetPropertyValue(referenceEmpire, position, propertyName, GetPropertyMethod.NeutralValue);
            case GetPropertyMethod.NeutralValue:
                {
                    // NeutralValue requires the position to be a star system node; the assertion
                    // guards the cast result.
                    StarSystemNode starSystemNode = this.positioningService.Target.GetGameNode(position) as StarSystemNode;
                    Game.AssertNotNull(starSystemNode);
                    return starSystemNode.SimulationObject.GetPropertyValue(propertyName);
                }
        }
        throw new ArgumentOutOfRangeException("method");
    }

    /// <summary>
    /// Portal travel needs a usable portal at both ends, judged by NodeHasPortal for the same
    /// empire.
    /// </summary>
    public bool CanUseSystemPortals(Empire empire, NodePosition start, NodePosition goal)
    {
        return this.NodeHasPortal(empire, start) && this.NodeHasPortal(empire, goal);
    }

    /// <summary>
    /// Rebuilds the node's EmpiresWithTraitors from every system on it. The empire loop stops at
    /// the first empire that is not a MajorEmpire, so only the leading run of major empires in
    /// Game.Empires is checked.
    /// </summary>
    public void RefreshTraitors(StarSystemNode starSystemNode)
    {
        int countBeforeRefresh = starSystemNode.EmpiresWithTraitors.Count;
        starSystemNode.EmpiresWithTraitors.Clear();
        foreach (ColonizedStarSystem colonizedStarSystem in this.GetValues(starSystemNode.NodePosition))
        {
            for (int i = 0; i < this.Game.Empires.Length; i++)
            {
                MajorEmpire majorEmpire = this.Game.Empires[i] as MajorEmpire;
                if (majorEmpire == null)
                {
                    break;
                }
                if (starSystemNode.EmpiresWithTraitors.Contains(majorEmpire))
                {
                    continue;
                }
                if (colonizedStarSystem.HasTraitors(majorEmpire))
                {
                    starSystemNode.EmpiresWithTraitors.Add(majorEmpire);
                }
            }
        }
        // Marks visibility dirty and notifies listeners only when the number of empires differs
        // from the count before the rebuild.
        if (countBeforeRefresh != starSystemNode.EmpiresWithTraitors.Count)
        {
            starSystemNode.VisibilityDirty = true;
            starSystemNode.NotifyTraitorsChanged();
        }
    }
    #endregion

    #region IEnumerable implementation
    /// <summary>
    /// Walks each position's list by index, in the multimap's value order.
    /// </summary>
    public IEnumerator<ColonizedStarSystem> GetEnumerator()
    {
        foreach (List<ColonizedStarSystem> value in this.colonizedStarSystems.Values)
        {
            int index = 0;
            while (index < value.Count)
            {
                ColonizedStarSystem current = value[index];
                yield return current;
                index++;
            }
        }
        yield break;
    }

    /// <summary>
    /// The non-generic enumerator simply forwards every item of the generic one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        IEnumerator enumerator = this.GetEnumerator();
        while (enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }
    }
    #endregion

    #region IRepositoryService implementation
    /// <summary>
    /// Adds the system to the map and to the flat list if that list exists, hooks its visibility
    /// and state events, then raises the collection change, which triggers a full UpdateInfluence.
    /// Registering an instance twice subscribes its handlers twice, so its events would be
    /// forwarded twice.
    /// </summary>
    public void Register(ColonizedStarSystem instance)
    {
        this.colonizedStarSystems.Add(instance.NodePosition, instance);
        if(this.starSystemsList != null)
        {
            this.starSystemsList.Add(instance);
        }
        instance.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystem_OnVisibilityLayerChanged);
        instance.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_StateChanged);
        this.NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction.Add, instance);
    }
    /// <summary>
    /// Removes the system from the map and the flat list, then raises Remove, which also reruns
    /// UpdateInfluence.
    /// </summary>
    public void Unregister(ColonizedStarSystem instance)
    {
        this.colonizedStarSystems.Remove(instance.NodePosition, instance);
        if (this.starSystemsList != null)
        {
            this.starSystemsList.Remove(instance);
        }
        this.NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction.Remove, instance);
    }
    #endregion

    #region IColonizedStarSystemRepositoryControl implementation
    /// <summary>
    /// Counts only Outpost-state systems at the node; a position with no entry gives 0.
    /// </summary>
    public int GetNumberOfOutpostOnNode(NodePosition position)
    {
        List<ColonizedStarSystem> colonizedStarSystems;
        int outpostCount = 0;
        if (this.colonizedStarSystems.TryGetValue(position, out colonizedStarSystems))
        {
            for (int i = 0; i < colonizedStarSystems.Count; i++)
            {
                if (colonizedStarSystems[i].State == StarSystemState.Outpost)
                {
                    outpostCount++;
                }
            }
        }
        return outpostCount;
    }

    /// <summary>
    /// Validates both arguments and asserts that ownership really changes, then posts a swap-owner
    /// order through the current owner's server controller. The transfer happens when that order is
    /// processed, not in this call.
    /// </summary>
    public void ServerTransferOutpost(ColonizedStarSystem outpost, Empire newOwner)
    {
        if (outpost == null)
        {
            throw new NullReferenceException("outpost");
        }
        if (newOwner == null)
        {
            throw new NullReferenceException("newOwner");
        }
        Game.Assert(outpost.Empire != newOwner);
        Game.Assert(outpost.State == StarSystemState.Outpost);
        Game.AssertNotNull(outpost.Empire.PlayerControllers.Server);
        Game.AssertNotNull(newOwner.PlayerControllers.Server);
        OrderSwapColonizedStarSystemOwner order = new OrderSwapColonizedStarSystemOwner(outpost.Empire.Index, outpost, newOwner, newOwner, false, true, false, false);
        outpost.Empire.PlayerControllers.Server.PostOrder(order);
    }

    /// <summary>
    /// For each node, collects the outposts that have population and whose
    /// AutomaticallyTurnsIntoColony property is positive. Only a node with exactly one such
    /// candidate has that outpost completed; with zero or several candidates the node is left as it
    /// is this pass.
    /// </summary>
    void IColonizedStarSystemRepositoryControl.ServerRefreshOutpostsState()
    {
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> current in this.colonizedStarSystems)
        {
            List<ColonizedStarSystem> starSystems = current.Value;

            var candidateOutposts = new Dictionary<ColonizedStarSystem, float>();

            foreach (ColonizedStarSystem starSystem in starSystems)
            {
                if (starSystem.State != StarSystemState.Outpost)
                {
                    continue;
                }
                if (starSystem.PopulationCount <= 0)
                {
                    continue;
                }
                if (starSystem.GetPropertyValue(SimulationProperties.StarSystem.AutomaticallyTurnsIntoColony) <= 0f)
                {
                    continue;
                }
                candidateOutposts.Add(starSystem, starSystem.SystemGrowthStock);
            }

            ColonizedStarSystem turningOutpost = null;

            if (candidateOutposts.Count == 0)
            {
                continue;
            }

            if (candidateOutposts.Count > 1)
            {
                continue;
            }

            turningOutpost = candidateOutposts.Keys.ElementAt(0);
            Game.AssertNotNull(turningOutpost);
            (this as IColonizedStarSystemRepositoryControl).ServerCompleteOutpost(turningOutpost);
        }
    }

    /// <summary>
    /// Does nothing when the new colony's node has no entry. Otherwise it walks the node's outposts
    /// backwards, skipping any that are scheduled for decolonization. The matching outpost is
    /// promoted, and every other outpost is handed to the winner's empire. If newColony is not
    /// itself an eligible outpost, the others are still transferred to its empire but no promotion
    /// orders are posted.
    /// </summary>
    void IColonizedStarSystemRepositoryControl.ServerCompleteOutpost(ColonizedStarSystem newColony)
    {
        if (!this.colonizedStarSystems.ContainsKey(newColony.NodePosition))
        {
            return;
        }

        var otherColonizedSystems = this.colonizedStarSystems[newColony.NodePosition];

        for (int i = otherColonizedSystems.Count - 1; i >= 0; i--)
        {
            ColonizedStarSystem otherSys = otherColonizedSystems[i];
            if (otherSys.State != StarSystemState.Outpost)
            {
                continue;
            }
            if (otherSys.IsScheduledForDecolonization)
            {
                continue;
            }
            if (newColony == otherSys)
            {
                // Orders are posted on the winner owner's server controller: first the switch to
                // Colony, then the construction queue is cleared.
                OrderChangeStarSystemState order1 = new OrderChangeStarSystemState(otherSys.Empire.Index, otherSys.GUID, StarSystemState.Colony);
                otherSys.Empire.PlayerControllers.Server.PostOrder(order1);

                OrderClearConstructionQueue order2 = new OrderClearConstructionQueue(otherSys.Empire.Index, otherSys);
                otherSys.Empire.PlayerControllers.Server.PostOrder(order2);

                // A colony promoted with no population has its growth stock emptied by
                // transferring the negative of its current value, and then gets one population
                // unit of its faction's major affinity.
                if (newColony.PopulationCount == 0)
                {
                    OrderTransferResource order3 = new OrderTransferResource(otherSys.Empire.Index, otherSys.GUID, DepartmentOfTheTreasury.Resources.SystemGrowth, -otherSys.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock));
                    otherSys.Empire.PlayerControllers.Server.PostOrder(order3);

                    OrderTransferPopulationOnSystem order4 = new OrderTransferPopulationOnSystem(otherSys.Empire.Index, otherSys.GUID, otherSys.Empire.Faction.MajorPopulationAffinity.Affinity, 1);
                    otherSys.Empire.PlayerControllers.Server.PostOrder(order4);
                }

                IEventService eventService = Services.GetService<IEventService>();
                Game.AssertNotNull(eventService);
                List<Empire> failedEmpires = new List<Empire>();
                // Built from every system at the node whose owner differs from the winner's,
                // whatever that system's state.
                foreach (ColonizedStarSystem failedSys in otherColonizedSystems)
                {
                    if (failedSys.Empire.Index != otherSys.Empire.Index)
                    {
                        failedEmpires.Add(failedSys.Empire);
                    }
                }
                // The winner gets one event and each losing empire its own copy; every copy names
                // the winner and the full list of losers.
                eventService.Notify(new EventOutpostCompetitionEnded(otherSys.Empire, otherSys, otherSys.Empire, failedEmpires));
                foreach (Empire empire in failedEmpires)
                {
                    eventService.Notify(new EventOutpostCompetitionEnded(empire, otherSys, otherSys.Empire, failedEmpires));
                }
            }
            else
            {
                // Each losing outpost goes to the winner through a posted order, which asserts
                // that the outpost belongs to a different empire than the winner.
                this.ServerTransferOutpost(otherSys, newColony.Empire);
            }
        }
    }
    #endregion

    #region GameAncillary implementation
    /// <summary>
    /// Removes the treasury and diplomacy subscriptions made in LoadGame; a method-group -= matches
    /// the delegate that was added. The defense references are dropped as well.
    /// </summary>
    protected override void Releasing()
    {
        this.departmentOfDefenseReferences = null;
        if (this.Game.Empires != null)
        {
            for (int i = 0; i < this.Game.Empires.Length; i++)
            {
                Empire empire = this.Game.Empires[i];
                DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
                if (departmentOfTheTreasury != null)
                {
                    departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                }
                DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                if (departmentOfForeignAffairs != null)
                {
                    departmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
                }
            }
        }
        base.Releasing();
    }
    #endregion

    #region IInfluenceService implementation
    /// <summary>
    /// Uses the node's galaxy position with roots taken into account.
    /// </summary>
    public bool TryGetInfluence(GameNode node, out ColonizedStarSystem systemWhichInfluences)
    {
        return this.TryGetInfluence(node.GalaxyPosition, out systemWhichInfluences, false);
    }

    /// <summary>
    /// Scans every galaxy node. If the queried position is exactly a node fully rooted by an owner
    /// (RootingValue &gt;= 1), that owner's living home system is returned at once, even if an
    /// earlier node had already produced a candidate. Otherwise, for each node holding systems, its
    /// strongest influencer competes with strength (1 - (d/r)^p) * r, where r is the radius, d the
    /// distance and p the falloff power. The roots owner's Index must fall inside the major-empire
    /// array.
    /// </summary>
    public bool TryGetInfluence(GalaxyPosition position, out ColonizedStarSystem systemWhichInfluences, bool ignoreRoots = false)
    {
        float maximumInfluenceRadius = 0f;
        systemWhichInfluences = null;
        GameNode[] gameNodes = this.Game.Galaxy.GameNodes;
        for (int i = 0; i < gameNodes.Length; i++)
        {
            GameNode gameNode = gameNodes[i];
            if (!ignoreRoots && gameNode.GalaxyPosition == position)
            {
                SpaceRoots roots = gameNode.Roots;
                if (roots.Owner != null && roots.RootingValue >= 1f && this.departmentOfTheInteriors != null)
                {
                    ColonizedStarSystem homeSystem = this.departmentOfTheInteriors[roots.Owner.Index].HomeSystem;
                    if (homeSystem != null && !homeSystem.Destroyed)
                    {
                        systemWhichInfluences = homeSystem;
                        return true;
                    }
                }
            }
            if (this.HasSystems(gameNode.NodePosition))
            {
                float influenceRadius;
                ColonizedStarSystem starSystem;
                if (this.TryGetInfluenceRadius(gameNode.NodePosition, out starSystem, out influenceRadius))
                {
                    Game.Assert(influenceRadius > 0f, "Influencing system {0} has no influence radius...", new object[]
                    {
                        starSystem
                    });
                    // Comparing squared distances first avoids a square root for nodes that are
                    // out of range.
                    float squareMagnitude = (position - gameNode.GalaxyPosition).SquareMagnitude;
                    if (squareMagnitude <= influenceRadius * influenceRadius)
                    {
                        // After the squared check, d/r lies in [0,1]; it is 0 at the system's node
                        // and 1 at its edge.
                        float distanceRatio = (float)Math.Sqrt((double)squareMagnitude) / influenceRadius;
                        Game.Assert(distanceRatio >= 0f && distanceRatio <= 1f, "Influence distance ratio is invalid.");
                        // Strength equals r at the centre and 0 at the edge. Example with p = 1: r
                        // 10, d 5 gives 5; a smaller system with r 4, d 1 gives 3, so the larger
                        // one wins. With p = 2 the first gives (1 - 0.25) * 10 = 7.5.
                        float influenceStrength = (1f - (float)Math.Pow((double)distanceRatio, (double)this.InfluenceStrenghtPower)) * influenceRadius;
                        // maximumInfluenceRadius holds the best strength so far. The first
                        // in-range system is accepted even at strength 0, and on a tie the earlier
                        // node keeps the win.
                        if (systemWhichInfluences == null || influenceStrength > maximumInfluenceRadius)
                        {
                            systemWhichInfluences = starSystem;
                            maximumInfluenceRadius = influenceStrength;
                        }
                    }
                }
            }
        }
        return systemWhichInfluences != null;
    }
    /// <summary>
    /// Picks, among the non-destroyed systems at the node, the one with the largest positive
    /// LastInfluenceValue; ties keep the earlier one. The values are snapshots taken by
    /// UpdateInfluence, so between passes they lag behind the live property.
    /// </summary>
    public bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius)
    {
        systemWhichInfluences = null;
        maximumInfluenceRadius = 0f;

        List<ColonizedStarSystem> colonizedSystems;
        if (!this.colonizedStarSystems.TryGetValue(nodePosition, out colonizedSystems))
        {
            return false;
        }
        for (int j = 0; j < colonizedSystems.Count; j++)
        {
            ColonizedStarSystem colonizedSystem = colonizedSystems[j];
            if (colonizedSystem.Destroyed)
            {
                continue;
            }
            // This check only matters for a system whose NodePosition differs from the key it is
            // stored under.
            if (colonizedSystem.NodePosition != nodePosition && !colonizedSystem.CanInfluenceOthers)
            {
                Game.Log("[MinorFactions] Ignoring {0} because it cannot influence others.", colonizedSystem.LocalizedName);
                continue;
            }

            float lastInfluenceValue = colonizedSystem.LastInfluenceValue;
            if (lastInfluenceValue <= 0f)
            {
                continue;
            }
            if (systemWhichInfluences == null || lastInfluenceValue > maximumInfluenceRadius)
            {
                systemWhichInfluences = colonizedSystem;
                maximumInfluenceRadius = lastInfluenceValue;
            }
        }
        return systemWhichInfluences != null;
    }
    /// <summary>
    /// Adds the winning system's estimate of its next radius; the estimate stays 0 when no system
    /// influences the node.
    /// </summary>
    public bool TryGetInfluenceRadius(NodePosition nodePosition, out ColonizedStarSystem systemWhichInfluences, out float maximumInfluenceRadius, out float nextInfluenceRadiusEstimation)
    {
        nextInfluenceRadiusEstimation = 0f;
        if (this.TryGetInfluenceRadius(nodePosition, out systemWhichInfluences, out maximumInfluenceRadius))
        {
            Game.AssertNotNull(systemWhichInfluences);
            nextInfluenceRadiusEstimation = systemWhichInfluences.GetPropertyValue(SimulationProperties.StarSystem.SystemNextInfluenceRadiusEstimation);
            return true;
        }
        return false;
    }

    /// <summary>
    /// For each owned, convertible colony, looks at its influencing system. That system must be an
    /// owned colony whose influence owner differs from the colony's empire and is allowed to
    /// auto-convert, and the colony's conversion progress toward that owner must have reached 1.
    /// When all of this holds, an order is posted through the colony's own owner's server
    /// controller.
    /// </summary>
    void IColonizedStarSystemRepositoryControl.RefreshInfluenceConversion()
    {
        foreach (ColonizedStarSystem colonizedStarSystem in this)
        {
            if (colonizedStarSystem.State != StarSystemState.Colony)
            {
                continue;
            }
            if (false == colonizedStarSystem.CanBeConverted)
            {
                continue;
            }
            if (colonizedStarSystem.Empire == null)
            {
                continue;
            }
            ColonizedStarSystem systemWhichInfluences = colonizedStarSystem.SystemWhichInfluences;
            if (systemWhichInfluences == null || systemWhichInfluences.Empire == null)
            {
                continue;
            }
            if(systemWhichInfluences.State != StarSystemState.Colony)
            {
                continue;
            }
            // Colonies already under their owner's or a friend's influence are never converted.
            if (colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.OwnerFriend || colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.Owner)
            {
                continue;
            }
            if (systemWhichInfluences.InfluenceOwner == colonizedStarSystem.Empire)
            {
                continue;
            }
            if (systemWhichInfluences.InfluenceOwner.GetPropertyValue(SimulationProperties.Empire.CanAutoConvertSystem) <= 0f)
            {
                continue;
            }
            // Progress is measured toward the influence owner, not toward the influencing system's
            // Empire.
            float influenceConversionProgress = colonizedStarSystem.GetInfluenceConversionProgress(systemWhichInfluences.InfluenceOwner);
            if (influenceConversionProgress < 1f)
            {
                continue;
            }
            Game.AssertNotNull(colonizedStarSystem.Empire.PlayerControllers.Server);
            // An influence owner with motherships consumes the colony's population; any other
            // owner captures the system.
            if (systemWhichInfluences.InfluenceOwner.HasMotherships)
            {
                Order order = new OrderConsumeInfluencedSystemPopulation(colonizedStarSystem.Empire.Index, colonizedStarSystem, systemWhichInfluences.InfluenceOwner);
                colonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
            }
            else
            {
                Order order = new OrderCaptureStarSystemWithInfluence(colonizedStarSystem.Empire.Index, colonizedStarSystem, systemWhichInfluences.InfluenceOwner);
                colonizedStarSystem.Empire.PlayerControllers.Server.PostOrder(order);
            }
        }
    }

    /// <summary>
    /// Full recomputation, and the order of steps matters. Radii are snapshotted first because
    /// TryGetInfluenceRadius reads LastInfluenceValue during the per-node pass. Each node's
    /// influencer is then assigned, fleets are refreshed, and systems influenced by another empire
    /// are counted per empire. The counts are written to the empire properties, and finally
    /// listeners are told which defense-department entries had fleet changes.
    /// </summary>
    public void UpdateInfluence()
    {
        // The loop bound comes from the StarSystemsList getter, which also builds the cache, so
        // reading the field inside the loop is always non-null.
        for (int i = this.StarSystemsList.Count, j = 0; j < i; j++)
        {
            ColonizedStarSystem colonizedStarSystem = this.starSystemsList[j];
            colonizedStarSystem.LastInfluenceValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceRadius);
        }
        GameNode[] gameNodes = this.Game.Galaxy.GameNodes;
        for (int k = 0; k < gameNodes.Length; k++)
        {
            GameNode gameNode = gameNodes[k];
            this.UpdateNodeInfluence(gameNode);
        }
        // Cleared every pass, so the event carries only this pass's results.
        this.fleetsInfluenceEmpireCache.Clear();
        if (this.departmentOfDefenseReferences != null)
        {
            for (int l = 0; l < this.departmentOfDefenseReferences.Length; l++)
            {
                Cyrotor.WeakReference<DepartmentOfDefense> departmentOfDefenseReference = this.departmentOfDefenseReferences[l];
                Game.AssertNotNull(departmentOfDefenseReference);
                if (departmentOfDefenseReference.IsAlive)
                {
                    DepartmentOfDefense departmentOfDefense = departmentOfDefenseReference.Target;
                    Game.AssertNotNull(departmentOfDefense);
                    for (int m = 0; m < departmentOfDefense.Fleets.Count; m++)
                    {
                        // Contains keeps each department position at most once however many of its
                        // fleets report a refresh.
                        if (departmentOfDefense.Fleets[m].RefreshInfluence(true) && !this.fleetsInfluenceEmpireCache.Contains(l))
                        {
                            this.fleetsInfluenceEmpireCache.Add(l);
                        }
                    }
                }
            }
        }
        if (this.influencedSystemsCount == null)
        {
            // Allocated once, sized by the empire count at the first call.
            this.influencedSystemsCount = new int[this.Game.EmpiresCount];
        }
        foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> keyValuePair in this.colonizedStarSystems)
        {
            for (int n = 0; n < keyValuePair.Value.Count; n++)
            {
                ColonizedStarSystem colonizedStarSystem = keyValuePair.Value[n];
                if (colonizedStarSystem.Destroyed)
                {
                    continue;
                }
                // Lost systems still count while they are decaying.
                if (colonizedStarSystem.State == StarSystemState.Lost && false == colonizedStarSystem.IsInDecay)
                {
                    continue;
                }
                if (colonizedStarSystem.SystemWhichInfluences == null || colonizedStarSystem.SystemWhichInfluences.Empire == null)
                {
                    continue;
                }
                // Systems influenced by their own empire are not counted.
                if (colonizedStarSystem.SystemWhichInfluences.Empire == colonizedStarSystem.Empire)
                {
                    continue;
                }
                // The count goes to the influencing empire, not to the system's owner.
                this.influencedSystemsCount[colonizedStarSystem.SystemWhichInfluences.Empire.Index]++;
            }
        }
        // Every empire receives a value, including 0, and its counter is reset for the next pass.
        // This assumes Game.Empires positions match the counter indexes.
        for (int empireIndex = 0; empireIndex < this.influencedSystemsCount.Length; empireIndex++)
        {
            Empire empire = this.Game.Empires[empireIndex];
            empire.SetPropertyBaseValue(SimulationProperties.Empire.InfluencedSystemsCount, (float)this.influencedSystemsCount[empireIndex]);
            empire.Refresh(false);
            this.influencedSystemsCount[empireIndex] = 0;
        }
        if (this.InfluenceUpdated != null)
        {
            this.InfluenceUpdated(this, new InfluenceUpdatedEventArgs(this.fleetsInfluenceEmpireCache.ToArray()));
        }
    }

    /// <summary>
    /// Only changes to the system influence resource trigger the full recomputation.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        if (eventArgs.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.SystemInfluence)
        {
            return;
        }
        this.UpdateInfluence();
    }

    /// <summary>
    /// Every diplomatic relation change reruns the full pass, because the influence results depend
    /// on relations.
    /// </summary>
    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        this.UpdateInfluence();
    }

    /// <summary>
    /// The node keeps the winning system only when that system's owner sees the node at Exposed or
    /// above; otherwise its influencer is cleared. The setter is called only when the value
    /// actually changes.
    /// </summary>
    private void UpdateNodeInfluence(GameNode gameNode)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (this.TryGetInfluence(gameNode, out colonizedStarSystem) && gameNode.Visibility.GetLayer(colonizedStarSystem.Empire) >= EntityVisibility.Layer.Exposed)
        {
            if (gameNode.SystemWhichInfluences != colonizedStarSystem)
            {
                gameNode.SetSystemWhichInfluences(colonizedStarSystem);
            }
            return;
        }
        if (gameNode.SystemWhichInfluences != null)
        {
            gameNode.SetSystemWhichInfluences(null);
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// An empire can use a portal at a node in two ways. One is a fleet portal, checked only while
    /// the node is not in an encounter. The other is a system portal at the node. Either must
    /// belong to the empire itself or to an empire that shares portals with it: SharePortals also
    /// requires the empire's CanUsePortals, while SharePortalsEvenWithoutTrait does not.
    /// </summary>
    private bool NodeHasPortal(Empire empire, NodePosition position)
    {
        GameNode gameNode = this.positioningService.Target.GetGameNode(position);
        // Unknown positions have no portal.
        if (gameNode == null)
        {
            return false;
        }
        if (!gameNode.IsInEncounter && gameNode.FleetPortalEmpireIndexes.Count > 0)
        {
            for (int i = 0; i < gameNode.FleetPortalEmpireIndexes.Count; i++)
            {
                int portalEmpireIndex = gameNode.FleetPortalEmpireIndexes[i];
                if (portalEmpireIndex == empire.Index || ((DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && empire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
                {
                    return true;
                }
            }
        }
        List<ColonizedStarSystem> starSystemX;
        if (!this.colonizedStarSystems.TryGetValue(position, out starSystemX))
        {
            return false;
        }
        for (int j = 0; j < starSystemX.Count; j++)
        {
            ColonizedStarSystem starSystem = starSystemX[j];
            // && binds tighter than ||, so this condition groups the same way as the fleet-portal
            // check above.
            if (starSystem.HasPortal() && (starSystem.Empire == empire || DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, starSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortals) && empire.CanUsePortals || DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, starSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every add or remove notifies listeners first and then reruns the full influence pass.
    /// </summary>
    private void NotifyColonizedStarSystemCollectionChanged(CollectionChangeAction action, ColonizedStarSystem colonizedStarSystem)
    {
        if (this.OnColonizedStarSystemCollectionChanged != null)
        {
            this.OnColonizedStarSystemCollectionChanged(this, new CollectionChangeEventArgs(action, colonizedStarSystem));
        }
        this.UpdateInfluence();
    }

    /// <summary>
    /// Re-raised with the repository as sender; the originating system is reachable only through
    /// the args.
    /// </summary>
    private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs args)
    {
        if (this.OnColonizedStarSystemVisibilityChanged != null)
        {
            this.OnColonizedStarSystemVisibilityChanged(this, args);
        }
    }

    /// <summary>
    /// Same forwarding pattern as the visibility handler, for state changes.
    /// </summary>
    private void ColonizedStarSystem_StateChanged(object sender, StarSystemStateChangedEventArgs args)
    {
        if (this.OnColonizedStarSystemStateChanged != null)
        {
            this.OnColonizedStarSystemStateChanged(this, args);
        }
    }
    #endregion
}
