/*
 * Holds a serializable record of a game's end state. The game constructor reads live services:
 * victory, alliances, major empires as OfflineEmpire, difficulty, speed, turn, session mode,
 * modded flag and a statistics snapshot, and saves the summary at most once per game. The
 * serialize methods write and restore most of these. Alliances are filled only by the game
 * constructor, so on a deserialized summary IsAlliedToPlayer returns true only for the player's
 * own index.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;

/// <summary>
/// Version 1 adds GameSessionMode, which SerializeElements reads only from data of version 1 or
/// later.
/// </summary>
[SerializationVersion(1)]
public class EndGameSummary : ISerializable
{
    public string Name { get; private set; }

    public long Date { get; private set; }

    public StaticString GameDifficulty { get; private set; }

    public StaticString GameSpeed { get; private set; }

    public string GameSessionMode { get; private set; }

    public int TurnNb { get; private set; }

    public EndGameSnapshot EndGameSnapshot { get; private set; }

    public OfflineEmpire[] Empires { get; private set; }

    public int PlayerIndex { get; private set; }

    public OfflineEmpire PlayerEmpire
    {
        // Requires Empires to be set and PlayerIndex to be in range.
        get { return this.Empires[this.PlayerIndex]; }
    }

    public IEnumerable<OfflineEmpire> OtherEmpires
    {
        get
        {
            // Yields every empire except the player, in array order.
            for (int index = 0; index < this.Empires.Length; index++)
            {
                if (index != this.PlayerIndex)
                {
                    yield return this.Empires[index];
                }
            }
            yield break;
        }
    }

    public VictoryConditionDefinition AchievedVictory
    {
        get
        {
            // Looked up lazily and cached only once found; while null, each read repeats the
            // lookup.
            if (this.privateAchievedVictory == null)
            {
                IDatabase<VictoryConditionDefinition> database = Databases.GetDatabase<VictoryConditionDefinition>(false);
                if (database != null)
                {
                    this.privateAchievedVictory = database.GetValue(this.achievedVictoryName);
                }
            }
            return this.privateAchievedVictory;
        }
    }

    public bool GameInProgress { get; private set; }

    public bool IsModded { get; private set; }

    public Quest.MetaplotState MetaplotState
    {
        get { return this.metaplotState; }
    }

    public bool MetaplotSuccess
    {
        get { return this.metaplotSuccess; }
    }

    public EndGameSummary()
    {
        // Summaries read from version 0 have no session mode element, so this default keeps the
        // property set.
        GameSessionMode = SessionMode.Default.ToString();
    }

    public EndGameSummary(Game game)
    {
        DateTime now = DateTime.Now;
        // ToBinary keeps the DateTime kind, so DateTime.FromBinary restores it.
        Date = now.ToBinary();
        Name = string.Format("EndGameSummary_{0}", now.ToString("#yyyyMMdd_@HHmmss"));
        IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
        Game.AssertNotNull(victoryManagementService);
        // Ranks are refreshed before the victory is read.
        victoryManagementService.ClientRefreshEmpireRanks();
        // Without an achieved victory the game counts as in progress and records the default
        // victory.
        if (victoryManagementService.AchievedVictory == null)
        {
            GameInProgress = true;
            achievedVictoryName = victoryManagementService.DefaultVictory.Name;
        }
        else
        {
            GameInProgress = false;
            achievedVictoryName = victoryManagementService.AchievedVictory.Name;
        }

        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        // Asserts, but still guards the null case so alliances stays null and IsAlliedToPlayer
        // finds nobody.
        Game.Assert(!(allianceRepositoryService == null));
        if (allianceRepositoryService != null)
        {
            alliances = new Cyrotor.Collections.Pair<string, int[]>[allianceRepositoryService.AllianceCount];
            int allianceIndex = 0;
            foreach (Alliance alliance in allianceRepositoryService)
            {
                Pair<string, int[]> item = new Pair<string, int[]>();
                item.First = alliance.LocalizedName;
                item.Second = new int[alliance.EmpireCount];
                int memberIndex = 0;
                IEnumerator<AllianceEmpire> allianceEmpires = alliance.AllianceEmpires;
                while (allianceEmpires.MoveNext())
                {
                    // Stores each member's empire index, which IsAlliedToPlayer compares with
                    // PlayerIndex.
                    item.Second[memberIndex++] = allianceEmpires.Current.Empire.Index;
                }
                alliances[allianceIndex++] = item;
            }
        }

        InitializeOfflineEmpires(game);
        GameDifficulty = game.GameDifficulty;
        GameSpeed = game.GameSpeed;
        TurnNb = game.Turn;
        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            GameSessionMode = sessionService.Session.SessionMode.ToString();
        }
        IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
        RuntimeModuleConfiguration[] configurations = runtimeService.Runtime.Configuration;
        // Counts as unmodded only when exactly one module is loaded and it is the vanilla module.
        if (configurations.Length == 1 && configurations[0].ModuleName == runtimeService.VanillaModuleName)
        {
            IsModded = false;
        }
        else
        {
            IsModded = true;
        }
        IGameStatisticsManagementService gameStatisticsManager = Services.GetService<IGameStatisticsManagementService>();
        this.EndGameSnapshot = new EndGameSnapshot(gameStatisticsManager.Snapshot);
        // Saves at most once per game; with modding tools enabled it neither saves nor sets the
        // flag.
        if (!game.EndGameSummaryAlreadySaved)
        {
            if (!Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
            {
                gameStatisticsManager.SaveEndGameSummary(this);
                game.EndGameSummaryAlreadySaved = true;
            }
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
        this.Date = serializer.SerializeAttribute<long>("Date", this.Date);
        // Name, date and modded flag are attributes; everything else is an element.
        this.IsModded= serializer.SerializeAttribute<bool>("IsModded", this.IsModded);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.TurnNb = serializer.SerializeElement<int>("TurnNb", this.TurnNb);
        this.PlayerIndex = serializer.SerializeElement<int>("PlayerIndex", this.PlayerIndex);
        this.GameInProgress = serializer.SerializeElement<bool>("GameInProgress", this.GameInProgress);
        this.GameDifficulty = serializer.SerializeElement<StaticString>("GameDifficulty", this.GameDifficulty);
        this.GameSpeed = serializer.SerializeElement<StaticString>("GameSpeed", this.GameSpeed);
        this.achievedVictoryName = serializer.SerializeElement<StaticString>("AchievedVictory", this.achievedVictoryName);
        this.Empires = serializer.SerializeElement<OfflineEmpire>("Empires", this.Empires);
        this.metaplotState = serializer.SerializeElement<Quest.MetaplotState>("MetaplotState", this.metaplotState);
        this.metaplotSuccess = serializer.SerializeElement<bool>("MetaplotSuccess", this.metaplotSuccess);
        this.EndGameSnapshot = serializer.SerializeElement<EndGameSnapshot>("EndGameSnapshot", this.EndGameSnapshot);
        if (versionProvider.GetVersionNumber() >= 1u)
        {
            this.GameSessionMode = serializer.SerializeElement<string>("GameSessionMode", this.GameSessionMode);
        }
    }

    public int FindEmpireIndexFromName(StaticString empireName)
    {
        for (int i = 0; i < this.Empires.Length; i++)
        {
            if (this.Empires[i].Name == empireName)
            {
                return i;
            }
        }
        // Returns the first matching index, or -1 when no empire has that name.
        return -1;
    }

    /// <summary>
    /// For example, with alliances [0,2] and [1,3] and player 0, index 2 gives true and 3 gives
    /// false.
    /// </summary>
    public bool IsAlliedToPlayer(int empireIndex)
    {
        if (empireIndex == this.PlayerIndex)
        {
            return true;
        }
        if (this.alliances != null)
        {
            for (int i = 0; i < this.alliances.Length; i++)
            {
                bool playerInAlliance = false;
                bool otherEmpireInAlliance = false;
                Pair<string, int[]> currentAlliance = this.alliances[i];
                for (int j = 0; j < currentAlliance.Second.Length; j++)
                {
                    int allianceEmpireIndex = currentAlliance.Second[j];
                    if (allianceEmpireIndex == this.PlayerIndex)
                    {
                        playerInAlliance = true;
                    }
                    if (allianceEmpireIndex == empireIndex)
                    {
                        otherEmpireInAlliance = true;
                    }
                    // Stops scanning members once both empires are found.
                    if (playerInAlliance && otherEmpireInAlliance)
                    {
                        break;
                    }
                }
                // The first alliance containing the player decides the result; if the player is in
                // no alliance, the answer is false.
                if (playerInAlliance)
                {
                    return otherEmpireInAlliance;
                }
            }
        }
        return false;
    }

    private void InitializeOfflineEmpires(Game game)
    {
        // Stays 0 when no empire is the player.
        this.PlayerIndex = 0;
        this.Empires = new OfflineEmpire[game.MajorEmpiresCount];
        int offlineEmpireIndex = 0;
        foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
        {
            this.Empires[offlineEmpireIndex] = new OfflineEmpire(majorEmpire);
            if (this.Empires[offlineEmpireIndex].IsPlayer)
            {
                this.PlayerIndex = offlineEmpireIndex;
                // Metaplot state comes from the player's empire only.
                Quest.FindMetaplotState(majorEmpire, out this.metaplotState, out this.metaplotSuccess);
            }
            offlineEmpireIndex++;
        }
    }

    private Quest.MetaplotState metaplotState;
    private bool metaplotSuccess;
    private StaticString achievedVictoryName;
    private VictoryConditionDefinition privateAchievedVictory;
    /// <summary>
    /// Each pair holds an alliance's localized name and its members' empire indices.
    /// </summary>
    private Pair<string, int[]>[] alliances;
}
