/*
 * Holds the state of one space battle between groups of contenders at an orbit. At construction it
 * builds the groups, the arena and any extra arena entities, and it keeps a registry of every
 * entity keyed by GUID; later it pairs attacker and defender flotillas into matches laid out side
 * by side. Phase reports arrive through OnPhaseReportReceived, and each instruction in them is
 * applied to registered entities through static handler tables keyed by instruction type and event
 * type. ComputeHonorGain feeds battle facts into a shared interpreter context and evaluates
 * scripted score providers. Dispose must run to detach ships, unsubscribe from the event service
 * and release the groups, arena and reports this encounter owns.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Implements several repository and provider interfaces at once, so the same object serves as the
/// entity registry passed to each group, the honor calculator and the mapping override for
/// interpreter lookups.
/// </summary>
public class Encounter : IHonorGainProvider, IGameEntity, IDisposable, IGalaxyEntityMappingOverride, IEncounterEntityRepository
{
    /// <summary>
    /// Handler signature for one report instruction. Handlers are static and receive the encounter
    /// explicitly, because they live in a static table shared by all encounters.
    /// </summary>
    public delegate void ParseReportInstructionDelegate(EncounterReportInstruction instruction, Encounter encounter);
    public delegate void ParseReportInstructionEventDelegate(EncounterReportInstruction_Event instruction, Encounter encounter);

    /// <summary>
    /// Starts at 1 but is replaced by the registry value in the static constructor, so this default
    /// only stands until the type is first used.
    /// </summary>
    public static float BattleScale = 1.0f;

    private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Lab;

    /// <summary>
    /// One slot per flotilla index, sized to the larger of the attacker and defender flotilla
    /// counts. A slot stays null where neither side has an active flotilla or no match definition
    /// exists, and the whole array is null until InitFlotillaMatches runs.
    /// </summary>
    private EncounterFlotillaMatch[] flotillaMatches;

    static readonly StaticString ScoreProviderListName = "BattleEnded";
    /// <summary>
    /// One-element list naming the treasury honor variable, used by the single-value
    /// ComputeHonorGain overload.
    /// </summary>
    static readonly StaticString[] HonorAsArray = new StaticString[] { DepartmentOfTheTreasury.HonorScoreVariableName };
    /// <summary>
    /// Shared by every encounter and reused across calls. ComputeHonorGain locks it and clears it
    /// before registering its variables, so concurrent calls cannot mix their values.
    /// </summary>
    static InterpreterContext InterpreterContext = new InterpreterContext();

    /// <summary>
    /// Dispatch tables filled once in the static constructor. Lookups use the instruction's exact
    /// runtime type, so a subclass of a registered type finds no handler.
    /// </summary>
    static Dictionary<Type, ParseReportInstructionDelegate> parseReportInstructionDelegates = new Dictionary<Type, ParseReportInstructionDelegate>();
    static Dictionary<EncounterEventType, ParseReportInstructionEventDelegate> parseReportInstructionEventDelegates = new Dictionary<EncounterEventType, ParseReportInstructionEventDelegate>();

    /// <summary>
    /// Timestamp of the next statistics sample; starts at zero and advances in steps of
    /// recordingStepDuration.
    /// </summary>
    double recordingLastTime;

    bool disposed;

    /// <summary>
    /// Holds only entities that implement IEncounterStatisticsRecorder and report
    /// AutonomouslyUpdated, each at most once.
    /// </summary>
    List<IEncounterStatisticsRecorder> statisticsRecorders = new List<IEncounterStatisticsRecorder>();

    /// <summary>
    /// Spacing between statistics samples, in the same unit as the currentTime passed to
    /// UpdateStatisticsRecorders.
    /// </summary>
    double recordingStepDuration = 5.0;

    /// <summary>
    /// Registry of every entity passed to Register (groups, arena, effect areas and others), keyed
    /// by encounter entity GUID. Report instructions resolve their targets through it.
    /// </summary>
    Dictionary<ulong, EncounterEntity> entitiesByGUID = new Dictionary<ulong, EncounterEntity>();

    IEventService eventService;

    /// <summary>
    /// Ships whose Encounter property Register set to this instance. Dispose walks this list to
    /// clear that back-reference.
    /// </summary>
    List<Ship> ships = new List<Ship>();

    /// <summary>
    /// Last GUID handed out. GenerateEncounterEntityGUID pre-increments it, so the first value
    /// issued is one above GameEntityGUID.Zero.
    /// </summary>
    ulong nextEncounterEntityGUID = GameEntityGUID.Zero;

    float speedScaleFactor = 1.0f;

    #region constructor
    /// <summary>
    /// Runs once before the type is first used: it reads the battle scale setting and fills both
    /// dispatch tables. A new instruction type or event type needs a line here; otherwise
    /// ParseReportInstruction skips it, although its sub-instructions are still walked.
    /// </summary>
    static Encounter()
    {
        BattleScale = Runtime.Registry.GetValue<float>("Gameplay/Encounter/BattleScale");
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Descriptor), ParseReportInstructionDescriptor);
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_UpdateProperty), ParseReportInstructionUpdateProperty);
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_EntityStatus), ParseReportInstructionEntityStatus);
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Medal), ParseReportInstructionMedal);
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_EmpireReward), ParseReportInstructionEmpireReward);
        parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Event), ParseReportInstructionEvent);
        parseReportInstructionEventDelegates.Add(EncounterEventType.PhaseStart, ParseReportInstructionEventPhaseStart);
        parseReportInstructionEventDelegates.Add(EncounterEventType.BattleEnd, ParseReportInstructionEventBattleEnd);
    }
    #endregion

    #region constructor
    /// <summary>
    /// Order matters here. Groups are created and registered first, because ApplyArenaGlobalEffects
    /// adds descriptors to every group, so the arena gets its GUID after them. With two groups, the
    /// groups get Zero+1 and Zero+2, the arena gets Zero+3, and effect areas follow. The orbit
    /// supplies both the extra arena entities and the global effects.
    /// </summary>
    public Encounter(GameEntityGUID guid, GameNode orbit, EncounterArenaDefinition arenaDefinition, Empire replayEmpire, ulong parentEncounterGUID)
    {
        this.GUID = guid;

        AssertNotNull(arenaDefinition);
        this.Orbit = orbit;

        BuildGroups(arenaDefinition);

        this.State = EncounterState.Setup;

        this.ParentEncounterGUID = parentEncounterGUID;

        this.Arena = new EncounterArena((GameEntityGUID)GenerateEncounterEntityGUID(), arenaDefinition, orbit);
        this.Register(this.Arena);

        this.BindArenaAdditionalEntities(this.Arena, orbit);
        this.ApplyArenaGlobalEffects(orbit);

        this.EncounterMode = EncounterMode.Auto;

        // GameTurn stays 0 when there is no game service or its game is not a Game.
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game is Game)
        {
            this.GameTurn = (gameService.Game as Game).Turn;
        }

        this.IsInitialExecution = true;
        this.ReplayEmpire = replayEmpire;
        // -1 means no phase is current yet; RestoreForPostExecutionWatch resets it the same way.
        this.CurrentPhaseIndex = -1;
        this.PhaseReports = new List<EncounterPhaseReport>();
        this.ShipsMarkedForDisposal = new List<Ship>();

        this.eventService = Services.GetService<IEventService>();
        // This subscription keeps the encounter reachable from the event service until Dispose
        // removes it.
        this.eventService.EventRaised += this.EventService_EventRaised;
    }
    #endregion

    #region Events

    public event EventHandler<EncounterStateChangedEventArgs> StateChanged;
    public event EventHandler<EncounterPhaseReportReceivedEventArgs> PhaseReportReceived;
    public event EventHandler<EncounterPhasesDurationChangedEventArgs> PhasesDurationChanged;
    public event EventHandler<EncounterJumpToPhaseRequestedEventArgs> JumpToPhaseRequested;
    public event EventHandler<EncounterSpeedScaleChangedEventArgs> SpeedScaleChanged;
    public event EventHandler BattleSetupTimerFinished;
    public event EventHandler BattleReplayTimerFinished;
    public event EventHandler<EventArgs> WarExhaustTrendDifferenceChange;

    public event Action ContendersJoined;

    #endregion

    #region IGameEntity Members

    public GameEntityGUID GUID { get; private set; }

    #endregion

    #region Diagnostics

    public static void Assert(bool condition)
    {
        if (condition == false)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void Assert(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
    }

    public static void Assert(bool condition, string format, params object[] args)
    {
        if (condition == false)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }


    /// <summary>
    /// Each log helper builds a stack trace that skips its own frame (the argument 1), so the
    /// logged frames start at the caller.
    /// </summary>
    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
    }

    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
    }

    public static void LogException(Exception exception)
    {
        Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
    }

    #endregion

    #region Properties

    public EncounterFlotillaMatch[] FlotillaMatches
    {
        get { return this.flotillaMatches; }
    }

    /// <summary>
    /// Returns the other side of the first match that holds the flotilla as attacker or as
    /// defender. The result is null when the flotilla is null, the matches are not built yet or no
    /// match contains it. A match may hold only one side, and then the opponent returned is null.
    /// </summary>
    public EncounterFlotilla GetFlotillaOpponent(EncounterFlotilla flotilla)
    {
        if (flotilla == null)
        {
            return null;
        }
        if (this.flotillaMatches != null)
        {
            EncounterFlotilla opponent = null;
            for (int i = 0; i < this.flotillaMatches.Length; i++)
            {
                if (this.flotillaMatches[i] == null)
                {
                    continue;
                }
                if (this.flotillaMatches[i].Attacker == flotilla)
                {
                    opponent = this.flotillaMatches[i].Defender;
                    break;
                }
                if (this.flotillaMatches[i].Defender == flotilla)
                {
                    opponent = this.flotillaMatches[i].Attacker;
                    break;
                }
            }
            return opponent;
        }
        return null;
    }

    /// <summary>
    /// Prefers the preceding slot and falls back to the following one only at index 0. For index 2
    /// it returns slot 1, for index 0 also slot 1, and with a single match null. The slot returned
    /// may itself be null.
    /// </summary>
    private EncounterFlotillaMatch GetNearbyMatch(int matchIndex)
    {
        if (matchIndex < 0 || matchIndex >= this.flotillaMatches.Length)
        {
            return null;
        }
        // first, we try the preceding match
        if (matchIndex > 0)
        {
            return this.flotillaMatches[matchIndex - 1];
        }
        // then, we try the following match
        else if (matchIndex < this.flotillaMatches.Length - 1)
        {
            return this.flotillaMatches[matchIndex + 1];
        }
        return null;
    }

    /// <summary>
    /// Pairs the attacker and defender flotillas that share an index into one match and lays the
    /// matches out along the x axis. When several groups share a role, only the last one in array
    /// order is used. A slot with no active flotilla on either side stays null and does not advance
    /// the layout.
    /// </summary>
    private void InitFlotillaMatches()
    {
        Boolean fx = true;

        EncounterGroup attackerGroup = null;
        EncounterGroup defenderGroup = null;
        int maximumFlotillaCount = 0;
        for (int groupIndex = 0; groupIndex < this.Groups.Length; groupIndex++)
        {
            if ((this.Groups[groupIndex].Role == global::EncounterGroupRole.Attacker) || (this.Groups[groupIndex].Role == global::EncounterGroupRole.Defender))
            {
                if (this.Groups[groupIndex].Role == global::EncounterGroupRole.Attacker)
                {
                    attackerGroup = this.Groups[groupIndex];
                }
                else
                {
                    defenderGroup = this.Groups[groupIndex];
                }
                int flotillaCount = this.Groups[groupIndex].Flotillas.Length;
                if (flotillaCount > maximumFlotillaCount)
                {
                    maximumFlotillaCount = flotillaCount;
                }
            }
        }
        this.flotillaMatches = new EncounterFlotillaMatch[maximumFlotillaCount];
        // Offsets start below zero so the 20-unit spacing is centred: with three placed matches
        // the extra offsets are -20, 0 and +20.
        int currentMatchIndex = -(maximumFlotillaCount / 2);
        Vector3 currentWorldPosition = Vector3.zero;
        for (int flotillaIndex = 0; flotillaIndex < this.flotillaMatches.Length; flotillaIndex++)
        {
            // A missing or inactive side goes to the match lookup as a null range and to the match
            // as a null flotilla.
            StaticString attackerOptimalRange = null;
            StaticString defenderOptimalRange = null;
            Boolean matchFound = false;

            EncounterFlotilla attackerFlotilla = attackerGroup.GetFlotillaByIndex(flotillaIndex);
            if (attackerFlotilla != null && attackerFlotilla.IsActiveInEncounter)
            {
                attackerOptimalRange = attackerFlotilla.FlotillaDefinition.OptimalRangeName;
                // matchFound becomes true as soon as either side has an active flotilla.
                matchFound |= fx;
            }
            else
            {
                attackerFlotilla = null;
            }
            EncounterFlotilla defenderFlotilla = defenderGroup.GetFlotillaByIndex(flotillaIndex);
            if (defenderFlotilla != null && defenderFlotilla.IsActiveInEncounter)
            {
                defenderOptimalRange = defenderFlotilla.FlotillaDefinition.OptimalRangeName;
                matchFound |= fx;
            }
            else
            {
                defenderFlotilla = null;
            }

			if (matchFound == false)
            {
                continue;
            }

            Boolean reverse = false;
            // The lookup sets reverse, and the value is handed unchanged to the new match.
            EncounterFlotillaMatchDefinition matchDefinition = EncounterFlotillaMatchDefinition.GetMatchFromFlotillaOptimalRanges(attackerOptimalRange, defenderOptimalRange, out reverse);
            // An undefined pair of ranges is logged and its slot left null, so those flotillas get
            // no trajectory from this method.
            if (matchDefinition == null)
            {
                LogError("The match involving flotillas with ranges {0} and {1} is not defined.",
                         attackerOptimalRange != null ? attackerOptimalRange.ToString() : "None",
                         defenderOptimalRange != null ? defenderOptimalRange.ToString() : "None");
                continue;
            }
            this.flotillaMatches[flotillaIndex] = new EncounterFlotillaMatch(matchDefinition, reverse, attackerFlotilla, defenderFlotilla);

            // Each match is placed at the running total of earlier widths, plus its own
            // half-width, plus the centring offset. With three matches 100 wide (extents 50), they
            // land at 0+50-20=30, 100+50+0=150 and 200+50+20=270.
            Vector3 targetPosition = Vector3.zero;
            targetPosition += currentWorldPosition;
            targetPosition += (Vector3.right * (this.flotillaMatches[flotillaIndex].Bounds.extents.x + (20 * currentMatchIndex)));
            currentMatchIndex++;
            currentWorldPosition += Vector3.right * this.flotillaMatches[flotillaIndex].Bounds.size.x;
            this.flotillaMatches[flotillaIndex].SetPosition(targetPosition, true);

            // we retrieve and assign the trajectory
            if (attackerFlotilla != null)
            {
                attackerFlotilla.Trajectory = this.flotillaMatches[flotillaIndex].AttackerTrajectory;
            }
            if (defenderFlotilla != null)
            {
                defenderFlotilla.Trajectory = this.flotillaMatches[flotillaIndex].DefenderTrajectory;
            }
        }
    }

    /// <summary>
    /// Shortcut for the honor variable alone; returns the first entry of the full result.
    /// </summary>
    public float ComputeHonorGain(Empire empire)
    {
        float[] values = ComputeHonorGain(empire, HonorAsArray);
        return values[0];
    }

    /// <summary>
    /// Computes the honor gain/penalty
    /// </summary>
    /// <param name="empire">The <see cref="Empire"/> for which we want to compute the score.</param>
    /// <param name="variableNames">The names of the variables that require computation.</param>
    /// <returns>The computed honor gain/penalty</returns>
    public float[] ComputeHonorGain(Empire empire, StaticString[] variableNames)
    {
        ScoreProviderListDefinition scoreProviderList = ScoreProviderEvent.GetScoreProviderListDefinitionFromName(Encounter.ScoreProviderListName);
        if (scoreProviderList == null || scoreProviderList.ScoreProviders == null)
        {
            return null;
        }

        lock (Encounter.InterpreterContext)
        {
            Encounter.InterpreterContext.Clear();

            // Assumes the empire has a contender here. The opponent is the leader that the group's
            // own GetOpponentLeader returns.
            EncounterContender contender = this.GetContenderByEmpireIndex(empire.Index);
            EncounterGroup group = contender.Group;
            EncounterContender opponent = group.GetOpponentLeader();
            EncounterGroup opponentGroup = opponent.Group;
            Boolean hasRetreated = (contender.EncounterMode == EncounterMode.Retreat);
            Boolean enemyHasRetreated = (opponent.EncounterMode == EncounterMode.Retreat);
            // Starts from the enemy group's total command points and subtracts each enemy ship
            // still alive, which leaves the points destroyed. A total of 30 with survivors worth
            // 10 and 5 gives 15.
            float enemyCPDestroyed = opponentGroup.Setup.OverallCommandPoints;
            float enemyHeroInjured = 0f;
            // Starts at float.MinValue so the loop keeps the largest multiplier among the group's
            // initial ships. With no ships it stays at float.MinValue.
            float honorGainMultiplier = float.MinValue;

            // Stays true only if every initial ship has the small civilian hull tag and no
            // offensive power; an empty group counts as civilian.
            Boolean isCivilian = true;
            List<EncounterShipSetup> shipsRelation = group.GetInitialSetupShipSetups();
            for (int i = 0; i < shipsRelation.Count; i++)
            {
                EncounterShipSetup setup = shipsRelation[i];
                if (setup.HonorGainMultiplier > honorGainMultiplier)
                {
                    honorGainMultiplier = setup.HonorGainMultiplier;
                }

                if (setup.SimulationObject.Tags.Contains("ClassHullSmallCivilian") == false || setup.SimulationObject.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower) > 0)
                {
                    isCivilian = false;
                }
            }

            // In a simple encounter a ship counts as surviving if the game entity repository still
            // holds it and it is not disposed. Otherwise survival comes from each encounter ship's
            // status, and injured heroes are counted only among survivors.
            if (this.IsSimpleEncounter)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(gameEntityRepositoryService);
                List<EncounterShipSetup> opponentShipSetups = opponentGroup.GetInitialSetupShipSetups();
                for (int i = 0; i < opponentShipSetups.Count; i++)
                {
                    EncounterShipSetup setup = opponentShipSetups[i];
                    Ship ship;
                    if (gameEntityRepositoryService.TryGetValue(setup.ShipGUID, out ship) && ship.Disposed == false)
                    {
                        enemyCPDestroyed -= ship.CommandPoints;
                        HeroShip heroShip = ship as HeroShip;
                        if (heroShip != null && heroShip.Hero.IsInjured())
                        {
                            enemyHeroInjured++;
                        }
                    }
                }
            }
            else
            {
                foreach (EncounterShip encounterShip in opponentGroup.GetEncounterShips())
                {
                    if (encounterShip.Status != EncounterEntityStatus.Destroyed)
                    {
                        enemyCPDestroyed -= encounterShip.Ship.CommandPoints;
                        HeroShip heroShip = encounterShip.Ship as HeroShip;
                        if (heroShip != null && heroShip.Hero.IsInjured())
                        {
                            enemyHeroInjured++;
                        }
                    }
                }


            }
            // Booleans are registered as 1.0 or 0.0 floats alongside the empire's simulation
            // object.
            Encounter.InterpreterContext.Register("Empire", empire.SimulationObject);
            if (hasRetreated)
            {
                Encounter.InterpreterContext.Register("HasRetreated", 1.0f);
            }
            else
            {
                Encounter.InterpreterContext.Register("HasRetreated", 0.0f);
            }
            if (enemyHasRetreated)
            {
                Encounter.InterpreterContext.Register("EnemyHasRetreated", 1.0f);
            }
            else
            {
                Encounter.InterpreterContext.Register("EnemyHasRetreated", 0.0f);
            }
            if (isCivilian)
            {
                Encounter.InterpreterContext.Register("IsCivilian", 1.0f);
            }
            else
            {
                Encounter.InterpreterContext.Register("IsCivilian", 0.0f);
            }
            Encounter.InterpreterContext.Register("EnemyCPDestroyed", enemyCPDestroyed);
            Encounter.InterpreterContext.Register("EnemyHeroInjured", enemyHeroInjured);
            Encounter.InterpreterContext.Register("HonorGainMultiplier", honorGainMultiplier);

            // Military power is summed over the initial setups of both groups, not the current
            // ones, so it measures strength at the start of the battle.
            float initialMilitaryPower = 0f;
            float enemyInitialMilitaryPower = 0f;
            for (int fi = 0; fi < group.InitialSetup.FlotillaSetups.Count; fi++)
            {
                EncounterFlotillaSetup setup = group.InitialSetup.FlotillaSetups[fi];
                for (int i = 0; i < setup.ShipSetups.Count; i++)
                {
                    EncounterShipSetup shipSetup = setup.ShipSetups[i];
                    initialMilitaryPower += shipSetup.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
                }
            }
            for (int fi = 0; fi < opponentGroup.InitialSetup.FlotillaSetups.Count; fi++)
            {
                EncounterFlotillaSetup setup = opponentGroup.InitialSetup.FlotillaSetups[fi];
                for (int i = 0; i < setup.ShipSetups.Count; i++)
                {
                    EncounterShipSetup shipSetup = setup.ShipSetups[i];
                    enemyInitialMilitaryPower += shipSetup.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
                }
            }

            Encounter.InterpreterContext.Register("InitialMilitaryPower", initialMilitaryPower);
            Encounter.InterpreterContext.Register("EnemyInitialMilitaryPower", enemyInitialMilitaryPower);

            var departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);
            // Stays 1 when the empire has no diplomatic object for the enemy leader's displayed
            // empire, or that object lacks the honor multiplier.
            float diplomaticModifier = 1.0f;
            var diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(opponentGroup.Leader.DisplayedEmpire.Index);
            if (diplomaticEmpireSimulationObject != null && diplomaticEmpireSimulationObject.HasProperty(SimulationProperties.DiplomaticEmpire.HonorGainMultiplier))
            {
                diplomaticModifier = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.DiplomaticEmpire.HonorGainMultiplier);
            }
            Encounter.InterpreterContext.Register("RelationHonorGainMultiplier", diplomaticModifier);
            // The influence bonus applies only when the system influencing this orbit belongs to
            // the empire being scored; otherwise 0 is registered.
            ColonizedStarSystem starSystem = this.Orbit.SystemWhichInfluences;
            if (starSystem != null && starSystem.Empire == empire)
            {
                Encounter.InterpreterContext.Register("BonusHonorFromInfluencingSystem", starSystem.GetPropertyValue(SimulationProperties.StarSystem.BonusHonorOnInfluencedFleets));
            }
            else
            {
                Encounter.InterpreterContext.Register("BonusHonorFromInfluencingSystem", 0);
            }

            // Results line up with variableNames by index. A missing provider leaves 0, and a
            // throwing one is logged and also leaves 0, while later variables are still computed.
            float[] values = new float[variableNames.Length];
            for (int vi = 0; vi < variableNames.Length; vi++)
            {
                ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderList.GetScoreProvider(variableNames[vi]);
                if (scoreProvider == null)
                {
                    continue;
                }
                try
                {
                    values[vi] = (float)Interpreter.Execute(scoreProvider.Tokens, Encounter.InterpreterContext);
                }
                catch (Exception e)
                {
                    Game.LogError("An exception was raised when computing an Encounter honor gain");
                    Game.LogException(e);
                }
            }
            return values;
        }
    }

    public List<EncounterPhaseReport> PhaseReports { get; private set; }

    /// <summary>
    /// Runs the instruction's own handler, if one is registered, then walks its sub-instructions
    /// depth first, parent before children. Passing false applies this instruction alone. An
    /// instruction with no registered handler still has its children processed.
    /// </summary>
    public void ParseReportInstruction(EncounterReportInstruction instruction, bool checkSubInstructions = true)
    {
        ParseReportInstructionDelegate parseInstructionDelegate = null;
        if (parseReportInstructionDelegates.TryGetValue(instruction.GetType(), out parseInstructionDelegate) == true)
        {
            parseInstructionDelegate(instruction, this);
        }
        if (checkSubInstructions == true)
        {
            for (int i = 0; i < instruction.SubInstructions.Count; i++)
            {
                this.ParseReportInstruction(instruction.SubInstructions[i], true);
            }
        }
    }

    /// <summary>
    /// An unknown entity GUID is ignored without a log, while an unknown descriptor name logs a
    /// warning. Any action other than Add removes the descriptor, and the entity is refreshed after
    /// either change.
    /// </summary>
    private static void ParseReportInstructionDescriptor(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_Descriptor descriptorInstruction = instruction as EncounterReportInstruction_Descriptor;
        EncounterEntity encounterEntity = null;
        if (encounter.TryGetValue(descriptorInstruction.EntityEncounterGUID, out encounterEntity) == false)
        {
            return;
        }
        var descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        AssertNotNull(descriptorDatabase);
        SimulationDescriptor descriptor = null;
        if (descriptorDatabase.TryGetValue(descriptorInstruction.DescriptorName, out descriptor) == false)
        {
            LogWarning("The descriptor {0} could not be found in the database.", descriptorInstruction.DescriptorName);
            return;
        }
        if (descriptorInstruction.Action == EncounterReportInstruction_Descriptor.ActionType.Add)
        {
            encounterEntity.SimulationObject.AddDescriptor(descriptor);
        }
        else
        {
            encounterEntity.SimulationObject.RemoveDescriptor(descriptor);
        }
        encounterEntity.Refresh(false);
    }

    /// <summary>
    /// Instructions whose entity is not registered are dropped. Otherwise the new value, the delta
    /// and the start time are passed to the entity.
    /// </summary>
    private static void ParseReportInstructionUpdateProperty(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_UpdateProperty updatePropertyInstruction = instruction as EncounterReportInstruction_UpdateProperty;
        EncounterEntity encounterEntity = null;
        if (encounter.TryGetValue(updatePropertyInstruction.EntityEncounterGUID, out encounterEntity) == false)
        {
            return;
        }
        encounterEntity.SetPropertyBaseValue(updatePropertyInstruction.PropertyName, updatePropertyInstruction.NewValue, updatePropertyInstruction.ValueDelta, updatePropertyInstruction.StartTime, false);
    }

    /// <summary>
    /// Sets the reported status; ComputeHonorGain later reads Destroyed from it to decide which
    /// enemy ships survived.
    /// </summary>
    private static void ParseReportInstructionEntityStatus(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_EntityStatus entityStatusInstruction = instruction as EncounterReportInstruction_EntityStatus;
        EncounterEntity encounterEntity = null;
        if (encounter.TryGetValue(entityStatusInstruction.EntityEncounterGUID, out encounterEntity) == false)
        {
            return;
        }
        encounterEntity.SetStatus(entityStatusInstruction.EntityStatus);
    }

    /// <summary>
    /// Only entities that implement IMedalHolder take medals. A missing medal database or an
    /// unknown medal name drops the instruction without a log.
    /// </summary>
    private static void ParseReportInstructionMedal(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_Medal medalInstruction = instruction as EncounterReportInstruction_Medal;
        EncounterEntity encounterEntity = null;
        if (encounter.TryGetValue(medalInstruction.EntityEncounterGUID, out encounterEntity) == false)
        {
            return;
        }
        IMedalHolder medalHolder = encounterEntity as IMedalHolder;
        if (medalHolder == null)
        {
            return;
        }
        var medalDatabase = Databases.GetDatabase<MedalDefinition>(false);
        if (medalDatabase != null)
        {
            MedalDefinition medalDefinition = null;
            if (medalDatabase.TryGetValue(medalInstruction.MedalName, out medalDefinition) == true)
            {
                medalHolder.AddMedal(medalDefinition);
            }
        }
    }

    /// <summary>
    /// The target is looked up by the reward's group GUID, and it must implement
    /// IEncounterEmpireRewardHolder for the reward to be added.
    /// </summary>
    private static void ParseReportInstructionEmpireReward(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_EmpireReward empireRewardInstruction = instruction as EncounterReportInstruction_EmpireReward;
        EncounterEntity encounterEntity = null;
        if (encounter.TryGetValue(empireRewardInstruction.Reward.GroupEncounterGUID, out encounterEntity) == false)
        {
            return;
        }
        IEncounterEmpireRewardHolder rewardHolder = encounterEntity as IEncounterEmpireRewardHolder;
        if (rewardHolder == null)
        {
            return;
        }
        rewardHolder.AddReward(empireRewardInstruction.Reward);
    }

    /// <summary>
    /// Second dispatch step, keyed by event type; event types without a handler are ignored.
    /// </summary>
    private static void ParseReportInstructionEvent(EncounterReportInstruction instruction, Encounter encounter)
    {
        EncounterReportInstruction_Event eventInstruction = instruction as EncounterReportInstruction_Event;
        ParseReportInstructionEventDelegate parseInstructionEventDelegate = null;
        if (parseReportInstructionEventDelegates.TryGetValue(eventInstruction.EventType, out parseInstructionEventDelegate) == true)
        {
            parseInstructionEventDelegate(eventInstruction, encounter);
        }
    }

    private static void ParseReportInstructionEventPhaseStart(EncounterReportInstruction_Event instruction, Encounter encounter)
    {
    }

    private static void ParseReportInstructionEventBattleEnd(EncounterReportInstruction_Event instruction, Encounter encounter)
    {
    }

    /// <summary>
    /// Instructions are applied in list order, each with its whole sub-instruction tree.
    /// </summary>
    private void ParsePhaseReport(EncounterPhaseReport phaseReport)
    {
        for (int i = 0; i < phaseReport.Instructions.Count; i++)
        {
            this.ParseReportInstruction(phaseReport.Instructions[i], true);
        }
    }

    /// <summary>
    /// Leaves out recorders that are not autonomously updated. The Contains check prevents double
    /// registration when Register runs twice for one entity.
    /// </summary>
    private void RegisterStatisticsRecorder(IEncounterStatisticsRecorder statisticsRecorder)
    {
        if (statisticsRecorder != null && statisticsRecorder.AutonomouslyUpdated && this.statisticsRecorders.Contains(statisticsRecorder) == false)
        {
            this.statisticsRecorders.Add(statisticsRecorder);
        }
    }

    private void UnregisterStatisticsRecorder(IEncounterStatisticsRecorder statisticsRecorder)
    {
        if (statisticsRecorder != null && statisticsRecorder.AutonomouslyUpdated)
        {
            this.statisticsRecorders.Remove(statisticsRecorder);
        }
    }

    /// <summary>
    /// Catches up on every sample due up to currentTime, passing each sample's own timestamp
    /// instead of currentTime. With the 5-unit step and recordingLastTime at 0, a call at 12
    /// records at 0, 5 and 10 and leaves the next sample at 15. The step must stay positive for the
    /// loop to end.
    /// </summary>
    private void UpdateStatisticsRecorders(double currentTime)
    {
        while (recordingLastTime <= currentTime)
        {
            for (int i = 0; i < this.statisticsRecorders.Count; i++)
            {
                this.statisticsRecorders[i].UpdateRecording(this.recordingLastTime);
            }
            this.recordingLastTime += this.recordingStepDuration;
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Logs first, then runs the full release; calls after the first return early.
    /// </summary>
    public void Dispose()
    {
        Log("Disposing Encounter {0}", this.GUID);
        this.Dispose(true);
    }

    /// <summary>
    /// True when every non-spectator group has a leader. A spectator group without a leader does
    /// not block it, and an empty Groups array gives true.
    /// </summary>
    public bool HaveGroupLeadersJoined()
    {
        bool joined = true;
        for (int i = 0; i < this.Groups.Length; i++)
        {
            if (this.Groups[i].Role == EncounterGroupRole.Spectator)
            {
                continue;
            }
            if (this.Groups[i].Leader == null)
            {
                joined = false;
                break;
            }
        }
        return joined;
    }

    /// <summary>
    /// Returns the first contender, in group order, whose empire index matches, or null.
    /// </summary>
    public EncounterContender GetContenderByEmpireIndex(int empireIndex)
    {
        for (int i = 0; i < this.Groups.Length; i++)
        {
            for (int j = 0; j < this.Groups[i].Contenders.Count; j++)
            {
                if (this.Groups[i].Contenders[j].Empire.Index == empireIndex)
                {
                    return this.Groups[i].Contenders[j];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the active player controller's empire, so the result is null when the local player has
    /// no contender in this battle.
    /// </summary>
    public EncounterContender GetLocalContender()
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        return this.GetContenderByEmpireIndex(playerControllerRepositoryService.ActivePlayerController.Empire.Index);
    }

    /// <summary>
    /// A -1 from the index search fails the range check, which gives null.
    /// </summary>
    public EncounterGroup GetGroupByEmpireIndex(int empireIndex)
    {
        int groupIndex = this.GetGroupIndexByEmpireIndex(empireIndex);
        if (0 <= groupIndex && groupIndex < this.Groups.Length)
        {
            return this.Groups[groupIndex];
        }
        return null;
    }

    public int GetGroupIndexByEmpireIndex(int empireIndex)
    {
        for (int i = 0; i < this.Groups.Length; i++)
        {
            for (int j = 0; j < this.Groups[i].Contenders.Count; j++)
            {
                if (this.Groups[i].Contenders[j].Empire.Index == empireIndex)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first combatant group whose Index differs from the given one, skipping Spectator
    /// and Undefined groups. With more than one candidate, only the first in array order is
    /// returned.
    /// </summary>
    public EncounterGroup GetEnemyGroup(int groupIndex)
    {
        for (int i = 0; i < Groups.Length; i++)
        {
            if ((this.Groups[i].Role == EncounterGroupRole.Spectator) || (this.Groups[i].Role == EncounterGroupRole.Undefined))
            {
                continue;
            }
            if (this.Groups[i].Index == groupIndex)
            {
                continue;
            }
            return Groups[i];
        }
        return null;
    }

    /// <summary>
    /// Lazy iterator: Groups is read when enumeration runs, not when the method is called.
    /// </summary>
    public IEnumerable<EncounterContender> GetContenders()
    {
        for (int groupIndex = 0; groupIndex < this.Groups.Length; groupIndex++)
        {
            for (int contenderIndex = 0; contenderIndex < this.Groups[groupIndex].Contenders.Count; contenderIndex++)
            {
                yield return this.Groups[groupIndex].Contenders[contenderIndex];
            }
        }
    }

    /// <summary>
    /// Same walk as GetContenders but skips spectator groups; groups with the Undefined role are
    /// still included.
    /// </summary>
    public IEnumerable<EncounterContender> GetActiveContenders()
    {
        for (int groupIndex = 0; groupIndex < this.Groups.Length; groupIndex++)
        {
            if (this.Groups[groupIndex].Role == EncounterGroupRole.Spectator)
            {
                continue;
            }
            for (int contenderIndex = 0; contenderIndex < this.Groups[groupIndex].Contenders.Count; contenderIndex++)
            {
                yield return this.Groups[groupIndex].Contenders[contenderIndex];
            }
        }
    }

    public EncounterGroup GetFirstGroupByRole(EncounterGroupRole role)
    {
        for (int groupIndex = 0; groupIndex < this.Groups.Length; groupIndex++)
        {
            if (this.Groups[groupIndex].Role == role)
            {
                return this.Groups[groupIndex];
            }
        }
        return null;
    }

    public IEnumerable<EncounterGroup> GetGroupsByRole(EncounterGroupRole role)
    {
        for (int groupIndex = 0; groupIndex < this.Groups.Length; groupIndex++)
        {
            if (this.Groups[groupIndex].Role == role)
            {
                yield return this.Groups[groupIndex];
            }
        }
    }

    /// <summary>
    /// StateChanged fires only on a real change; setting the current state again does nothing.
    /// </summary>
    public void SetState(EncounterState state)
    {
        if (state != this.State)
        {
            this.State = state;
            this.OnStateChanged(state);
        }
    }

    /// <summary>
    /// All three values are stored before PhasesDurationChanged is raised, so handlers can also
    /// read them back from the encounter.
    /// </summary>
    public void SetPhasesDuration(double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
    {
        this.PhasesDuration = phasesDuration;
        this.BattlePhasesStartTime = battlePhasesStartTime;
        this.BattlePhasesTotalTime = battlePhasesTotalDuration;
        if (this.PhasesDurationChanged != null)
        {
            this.PhasesDurationChanged(this, new EncounterPhasesDurationChangedEventArgs(this.PhasesDuration, battlePhasesStartTime, battlePhasesTotalDuration));
        }
    }

    /// <summary>
    /// Each timer fires at most once: its limit is reset to 0 before the event is raised, and a
    /// limit of 0 or less keeps it disabled. Both timers can fire in the same call.
    /// </summary>
    public void Update()
    {
        if (this.SetupTimeLimit > 0 && Game.Time >= this.SetupTimeLimit)
        {
            this.SetupTimeLimit = 0;
            if (this.BattleSetupTimerFinished != null)
            {
                this.BattleSetupTimerFinished(this, null);
            }
        }
        if (this.ReplayTimeLimit > 0 && Game.Time >= this.ReplayTimeLimit)
        {
            this.ReplayTimeLimit = 0;
            if (this.BattleReplayTimerFinished != null)
            {
                this.BattleReplayTimerFinished(this, null);
            }
        }
    }

    // events

    public void OnEncounterIsReadyToStart()
    {
        // Cancels the setup timer so BattleSetupTimerFinished cannot fire later, then builds the
        // flotilla matches, which needs an attacker group and a defender group whose flotillas are
        // in place.
        this.SetupTimeLimit = 0;
        this.InitFlotillaMatches();
    }

    public void OnJumpToPhase(int targetPhaseIndex)
    {
        if (this.JumpToPhaseRequested != null)
        {
            this.JumpToPhaseRequested(this, new EncounterJumpToPhaseRequestedEventArgs(this, targetPhaseIndex));
        }
    }

    public void OnPhaseReportReceived(EncounterPhaseReport phaseReport)
    {
        // Parses before storing and notifying, so subscribers see entities already updated by this
        // phase. HasReceivedAllPhaseReports becomes true on the last phase and is never reset
        // here.
        this.ParsePhaseReport(phaseReport);
        this.PhaseReports.Add(phaseReport);
        if (phaseReport.IsLastPhase == true)
        {
            this.HasReceivedAllPhaseReports = true;
        }
        if (this.PhaseReportReceived != null)
        {
            this.PhaseReportReceived(this, new EncounterPhaseReportReceivedEventArgs(this, phaseReport));
        }
    }

    public float WarExhaustTrendDifference { get; private set; }


    // IGalaxyEntityMappingOverride Members

    public bool TryResolve(out string mappingName)
    {
        mappingName = "Encounter";
        return true;
    }

    /// <summary>
    /// Supplies no interpreter context but still reports success.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return true;
    }

    // IEncounterEntityRepository Members

    public EncounterArena Arena { get; private set; }

    /// <summary>
    /// Adds the entity only if its GUID is new. An encounter ship also links its game ship back to
    /// this encounter, at most once. Statistics registration runs even for a duplicate GUID and
    /// relies on its own duplicate check.
    /// </summary>
    public void Register(EncounterEntity instance)
    {
        if (instance == null)
        {
            return;
        }
        if (entitiesByGUID.ContainsKey(instance.EncounterEntityGUID) == false)
        {
            entitiesByGUID.Add(instance.EncounterEntityGUID, instance);
            EncounterShip encounterShip = instance as EncounterShip;
            if (encounterShip != null && encounterShip.Ship != null && ships.Contains(encounterShip.Ship) == false)
            {
                encounterShip.Ship.Encounter = this;
                ships.Add(encounterShip.Ship);
            }
        }
        this.RegisterStatisticsRecorder(instance as IEncounterStatisticsRecorder);
    }

    /// <summary>
    /// Removes the entity and its recorder but leaves its ship in the ships list, so Dispose still
    /// clears that ship's back-reference.
    /// </summary>
    public void Unregister(EncounterEntity instance)
    {
        if (instance == null)
        {
            return;
        }
        this.entitiesByGUID.Remove(instance.EncounterEntityGUID);
        this.UnregisterStatisticsRecorder(instance as IEncounterStatisticsRecorder);
    }

    public bool TryGetValue(GameEntityGUID guid, out EncounterEntity encounterEntity)
    {
        return this.entitiesByGUID.TryGetValue(guid, out encounterEntity);
    }

    /// <summary>
    /// Pre-increment: successive calls return one, two, three and so on above GameEntityGUID.Zero,
    /// so Zero itself is never issued.
    /// </summary>
    public ulong GenerateEncounterEntityGUID()
    {
        return ++this.nextEncounterEntityGUID;
    }

    public Empire ReplayEmpire { get; set; }

    /// <summary>
    /// Switches to a manual replay of a battle that has already run. It clears the
    /// initial-execution flag, sets manual mode for the encounter and for the given empire's
    /// contender, clears the current phase and restores entities to their initial state. That
    /// empire must have a contender here.
    /// </summary>
    public void RestoreForPostExecutionWatch(int empireIndex)
    {
        this.IsInitialExecution = false;
        this.EncounterMode = EncounterMode.Manual;
        this.GetContenderByEmpireIndex(empireIndex).EncounterMode = EncounterMode.Manual;
        this.CurrentPhaseIndex = -1;
        // Set on the field, not through the property, so SpeedScaleChanged is not raised.
        this.speedScaleFactor = 1.0f;
        this.RestoreEntitiesSimulation();
    }

    /// <summary>
    /// Two passes: every entity is restored before any entity is refreshed, so no refresh runs
    /// while other entities still hold end-of-battle values. Each encounter ship's setup is pointed
    /// back at the restored simulation object and initial level, so setups and ships match again.
    /// </summary>
    public void RestoreEntitiesSimulation()
    {
        foreach (KeyValuePair<ulong, EncounterEntity> kvp in this.entitiesByGUID)
        {
            kvp.Value.RestoreToInitialState();
            EncounterShip encounterShip = kvp.Value as EncounterShip;
            if (encounterShip != null)
            {
                EncounterShipSetup encounterShipSetup = this.GetEncounterShipSetup(encounterShip);
                if (encounterShipSetup != null)
                {
                    encounterShipSetup.SimulationObject = encounterShip.SimulationObject;
                    encounterShipSetup.LevelName = encounterShip.InitialLevelDescriptorName;
                }
            }

        }
        foreach (KeyValuePair<ulong, EncounterEntity> kvp in this.entitiesByGUID)
        {
            kvp.Value.Refresh(false);
        }
    }

    /// <summary>
    /// Lists the leaders' empires joined by " and ", skipping groups without a leader. A missing
    /// first leader gives the not-initialized text instead.
    /// </summary>
    public override string ToString()
    {
        if (this.Groups == null || this.Groups.Length == 0 || this.Groups[0].Leader == null)
        {
            return "Encounter <not initialized>";
        }
        string result = string.Empty;
        for (int i = 0; i < this.Groups.Length; i++)
        {
            if (this.Groups[i].Leader == null)
            {
                continue;
            }
            if (string.IsNullOrEmpty(result) == false)
            {
                result += " and ";
            }
            result += this.Groups[i].Leader.Empire;
        }
        return "Encounter between " + result;
    }

    #endregion

    #region IEncounterEmpireRewardHolder Members

    /// <summary>
    /// Yields each group in array order as a reward holder.
    /// </summary>
    public IEnumerable<IEncounterEmpireRewardHolder> GetEmpireRewardHolders()
    {
        int i = 0;
        while (i < this.Groups.Length)
        {
            yield return this.Groups[i];
            i++;
        }
    }

    #endregion

    /// <summary>
    /// Sets IsSimpleEncounter. The disable preference wins and forces false. With fewer than two
    /// groups, or no player repository, the flag is left unchanged. Otherwise it is true when
    /// forced by preference, or when no group has retreated and no group leader belongs to a
    /// graphical player.
    /// </summary>
    public void UpdateIsSimpleEncounter()
    {
        if (Cyrotor.Unity.Framework.Application.Preferences.DisableSimpleEncounter)
        {
            this.IsSimpleEncounter = false;
            return;
        }

        if (this.Groups.Length < 2)
        {
            return;
        }

        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        if (playerRepositoryService == null)
        {
            Diagnostics.LogError("IPlayerRepositoryService is null");
            return;
        }

        this.IsSimpleEncounter = true;

        // When ForceSimpleEncounter is set, the checks below are skipped and the flag stays true.
        if (!Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
        {
            for (int i = 0; i < this.Groups.Length; i++)
            {
                EncounterGroup group = this.Groups[i];
                // Every group, spectators included, needs a leader at this point.
                Player player = playerRepositoryService.GetPlayerByEmpireIndex(group.Leader.Empire.Index);
                if (group.HasRetreated() || (player != null && player.Type == PlayerType.Graphical))
                {
                    this.IsSimpleEncounter = false;
                    break;
                }
            }
        }

        // A simple encounter keeps no replay empire, which makes CanBeReplayed false.
        if (this.IsSimpleEncounter)
        {
            this.ReplayEmpire = null;
        }
    }

    /// <summary>
    /// Raises the change event on every call, even when the value is unchanged.
    /// </summary>
    public void SetWarExhaustTrendDifference(float value)
    {
        WarExhaustTrendDifference = value;
        if (WarExhaustTrendDifferenceChange != null)
        {
            WarExhaustTrendDifferenceChange(this, new EventArgs());
        }
    }

    public void NotifyContendersJoined()
    {

        if (ContendersJoined != null)
        {
            ContendersJoined();
        }
    }

    private void OnStateChanged(EncounterState state)
    {
        if (this.StateChanged != null)
        {
            this.StateChanged(this, new EncounterStateChangedEventArgs(this, state));
        }
    }

    /// <summary>
    /// Each global descriptor is added to every group first, and each group is refreshed once
    /// afterwards rather than once per descriptor.
    /// </summary>
    private void ApplyArenaGlobalEffects(IEncounterGlobalEffectProvider globalEffectProvider)
    {
        foreach (SimulationDescriptor descriptor in globalEffectProvider.GetEncounterGlobalEffectDescriptors())
        {
            for (int i = 0; i < this.Groups.Length; i++)
            {
                this.Groups[i].AddDescriptor(descriptor, true);
            }
        }
        for (int i = 0; i < this.Groups.Length; i++)
        {
            this.Groups[i].Refresh(false);
        }
    }

    /// <summary>
    /// Fills each extra spot in the arena definition. A non-static spot takes the first provider
    /// entity whose type it accepts and that actually builds. A static spot, or one where nothing
    /// built, falls back to its default entity if it has one, and otherwise stays empty.
    /// </summary>
    private void BindArenaAdditionalEntities(EncounterArena arena, IEncounterEntityProvider additionalEntitiesProvider)
    {
        List<EncounterEntitySpotDefinition> additionalEntitySpots = arena.ArenaDefinition.AdditionalEntitySpots;
        if (additionalEntitySpots == null)
        {
            return;
        }
        for (int i = 0; i < additionalEntitySpots.Count; i++)
        {
            EncounterEntitySpotDefinition entitySpot = additionalEntitySpots[i];
            Boolean entityIsSet = false;
            if (entitySpot.IsStatic == false)
            {
                foreach (EncounterEntityDefinition additionalEntityDefinition in additionalEntitiesProvider.GetEncounterEntities())
                {
                    if (entitySpot.IsEntityTypeValid(additionalEntityDefinition.Type) == false)
                    {
                        continue;
                    }
                    if (this.BuildArenaAdditionalEntity(arena, entitySpot, additionalEntityDefinition) != null)
                    {
                        entityIsSet = true;
                        break;
                    }
                }
            }
            if (entityIsSet == false && entitySpot.DefaultEntity != null)
            {
                this.BuildArenaAdditionalEntity(arena, entitySpot, entitySpot.DefaultEntity);
            }
        }
    }

    /// <summary>
    /// Only effect-area definitions produce an entity; any other definition type returns null, so
    /// the caller tries its next candidate. A built entity gets the definition's descriptors and a
    /// refresh, then is added to the arena and to the registry.
    /// </summary>
    private EncounterEntity BuildArenaAdditionalEntity(EncounterArena arena, EncounterEntitySpotDefinition entitySpot, EncounterEntityDefinition additionalEntityDefinition)
    {
        EncounterEntity result = null;
        EncounterEntityDefinition_EffectArea effectArea = additionalEntityDefinition as EncounterEntityDefinition_EffectArea;
        if (effectArea != null)
        {
            result = new EncounterEffectArea((GameEntityGUID)this.GenerateEncounterEntityGUID(), entitySpot.Radius, effectArea.EntityFilter, entitySpot.Position, arena, effectArea);
        }
        if (result != null)
        {
            foreach (SimulationDescriptor descriptor in additionalEntityDefinition.GetDescriptors())
            {
                result.AddDescriptor(descriptor, false);
            }
            result.Refresh(false);
            arena.AddAdditionalEntity(result);

            this.Register(result);
        }
        return result;
    }

    /// <summary>
    /// Creates one group per playbook, passing the loop index as the group index and a fresh GUID,
    /// and registers each group as it is built.
    /// </summary>
    private void BuildGroups(EncounterArenaDefinition arenaDefinition)
    {
        int groupsCount = arenaDefinition.GetGroupsCount();
        Encounter.Assert(groupsCount >= 2, "An encounter can't be valid without at least 2 groups (current value = {0})", groupsCount);
        this.Groups = new EncounterGroup[groupsCount];
        for (int i = 0; i < groupsCount; i++)
        {
            EncounterPlaybookDefinition playbook = arenaDefinition.GetPlaybookByGroupIndex(i);
            this.Groups[i] = new EncounterGroup((GameEntityGUID)this.GenerateEncounterEntityGUID(), this, i, playbook);
            this.Register(this.Groups[i]);
        }
    }

    /// <summary>
    /// Releases owned objects once; the disposed flag turns later calls into no-ops. A ship's
    /// Encounter is cleared only if it still points here, so a ship already linked to another
    /// encounter is left alone. Marked ships are disposed, as are the groups, arena and phase
    /// reports, and the event subscription is removed.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            if (this.ships != null)
            {
                for (int i = 0; i < this.ships.Count; i++)
                {
                    Ship ship = this.ships[i];
                    if (ship != null && ship.Encounter == this)
                    {
                        ship.Encounter = null;
                    }
                }
                this.ships.Clear();
            }
            if (this.ShipsMarkedForDisposal != null)
            {
                for (int i = 0; i < this.ShipsMarkedForDisposal.Count; i++)
                {
                    Ship ship = this.ShipsMarkedForDisposal[i];
                    if (ship != null)
                    {
                        ship.Dispose();
                    }
                }
                this.ShipsMarkedForDisposal.Clear();
            }
            if (this.Groups != null)
            {
                for (int i = 0; i < this.Groups.Length; i++)
                {
                    this.Groups[i].Dispose();
                    this.Groups[i] = null;
                }
                this.Groups = null;
            }
            this.Orbit = null;
            if (this.Arena != null)
            {
                this.Arena.Dispose();
                this.Arena = null;
            }
            if (this.eventService != null)
            {
                this.eventService.EventRaised -= this.EventService_EventRaised;
                this.eventService = null;
            }
            this.entitiesByGUID.Clear();
            this.statisticsRecorders.Clear();
            this.PhasesDuration = null;
            if (this.PhaseReports != null)
            {
                for (int i = 0; i < this.PhaseReports.Count; i++)
                {
                    this.PhaseReports[i].Dispose();
                }
                this.PhaseReports.Clear();
            }
            this.disposed = true;
        }
    }

    #region EventService Management

    /// <summary>
    /// Collects destroyed ships of this encounter for disposal in Dispose. Motherships, hero ships
    /// and indestructible ships are never marked, and each ship is added at most once.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        EventShipDestroyed ship_destroyed_evt = (e.RaisedEvent as EventShipDestroyed);
        if (ship_destroyed_evt != null && ship_destroyed_evt.Ship != null)
        {
            Ship ship = ship_destroyed_evt.Ship;
            if ((ship.Encounter == this) && (!this.ShipsMarkedForDisposal.Contains(ship)) && (!(ship is Mothership)) && (!(ship is HeroShip)) && !ship.IsIndestructible)
            {
                this.ShipsMarkedForDisposal.Add(ship);
            }
        }
    }
    #endregion

    #region Ship management
    /// <summary>
    /// Searches the current setups of all groups, not the initial ones, matching on ship GUID;
    /// returns null when no setup lists the ship.
    /// </summary>
    private EncounterShipSetup GetEncounterShipSetup(EncounterShip ship)
    {
        for (int i = 0; i < this.Groups.Length; i++)
        {
            EncounterGroup group = this.Groups[i];
            for (int j = 0; j < group.Setup.FlotillaSetups.Count; j++)
            {
                EncounterFlotillaSetup flotillaSetup = group.Setup.FlotillaSetups[j];
                for (int k = 0; k < flotillaSetup.ShipSetups.Count; k++)
                {
                    EncounterShipSetup shipSetup = flotillaSetup.ShipSetups[k];
                    if (shipSetup.ShipGUID == ship.ShipGUID)
                    {
                        return shipSetup;
                    }
                }
            }
        }
        return null;
    }

    public double[] PhasesDuration { get; private set; }

    public double BattlePhasesStartTime { get; private set; }

    public double BattlePhasesTotalTime { get; private set; }

    public int CurrentPhaseIndex { get; set; }

    public int GameTurn { get; private set; }

    public bool HasBeenWatched { get; set; }

    public bool IsSimpleEncounter { get; set; }

    public EncounterMode EncounterMode { get; set; }

    public GameEntityGUID ParentEncounterGUID { get; private set; }

    /// <summary>
    /// True only while a replay empire is set; UpdateIsSimpleEncounter clears it for simple
    /// encounters.
    /// </summary>
    public bool CanBeReplayed
    {
        get
        {
            return this.ReplayEmpire != null;
        }
    }

    public bool IsInitialExecution { get; set; }

    public EncounterGroup[] Groups { get; private set; }

    public EncounterState State { get; set; }

    /// <summary>
    /// The setter always raises SpeedScaleChanged with the old and new values, even when they are
    /// equal.
    /// </summary>
    public float SpeedScaleFactor
    {
        get
        {
            return this.speedScaleFactor;
        }
        set
        {
            float oldValue = this.speedScaleFactor;
            this.speedScaleFactor = value;
            if (this.SpeedScaleChanged != null)
            {
                this.SpeedScaleChanged(this, new EncounterSpeedScaleChangedEventArgs(this, oldValue, value));
            }
        }
    }

    /// <summary>
    /// Game time at which BattleSetupTimerFinished fires; 0 or less means no timer. ReplayTimeLimit
    /// works the same way for the replay timer.
    /// </summary>
    public double SetupTimeLimit { get; set; }

    public double ReplayTimeLimit { get; set; }

    public GameNode Orbit { get; private set; }

    /// <summary>
    /// Filled by EventService_EventRaised and emptied by Dispose after it disposes each ship.
    /// </summary>
    public List<Ship> ShipsMarkedForDisposal { get; private set; }

    /// <summary>
    /// Set by OnPhaseReportReceived when a report flags itself as the last phase.
    /// </summary>
    public bool HasReceivedAllPhaseReports { get; private set; }
    #endregion
}
