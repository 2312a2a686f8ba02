/*
 * Drives the game end to end for automated functional tests: each public method marked
 * FunctionalTestMethod waits for the main menu, writes game settings and lobby slot factions
 * through ITestAutomationService, then hosts a session. Most tests hand off to RunAutotestSession,
 * which lets the AI play a set number of turns, opens in-game screens, can measure framerate and
 * gen-0 garbage collections, then quicksaves, reloads and closes. RunBattleTest instead spawns
 * fleets, forces war and starts scripted battles between pairs of empires, and
 * RunGalaxyGenerationTest repeatedly generates galaxies with different settings. All game orders
 * go through PostOrder, which serialises them with a static flag cleared by the OnOrderProcessed
 * callback, so only one order can be in flight at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Test;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Component = UnityEngine.Component;
using Coroutine = Cyrotor.Coroutine;

public static class TestAutomationCatalog
{
    /// <summary>
    /// Created at the start of RunPerformanceTest and stopped when the sampling loop ends.
    /// </summary>
    private static HighPerformanceCounter               counter;

    /// <summary>
    /// Set by PostOrder just before an order is posted and cleared by OnOrderProcessed. Because it
    /// is one static flag, orders must be posted one after another; a second concurrent PostOrder
    /// would share it.
    /// </summary>
    private static bool                                  isExecutingAnOrder;

    /// <summary>
    /// Short smoke test: 4 competitors on a random galaxy shape, random factions in slots 0 to 3,
    /// one automated turn with the intro skipped, a turn duration of 3, and a performance check.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunQuickTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        // Every test waits for the service to be ready and then for MainMenuScreen, because game
        // settings can only be changed from the main menu.
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Quick test");
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "4");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        // Switches off watching ground battles so a dialog does not stop automated turns.
        yield return testService.SetGameOption(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, "False");
        yield return ConfigureRandomFactions(4);

        yield return testService.OpenLobbyAndWatchSessionOpening(SessionMode.Host, false);

        yield return RunAutotestSession(1, true, true, 3);
    }

    /// <summary>
    /// Long run: 12 unique random competitors on a Huge galaxy for 200 turns, without skipping the
    /// intro, with the default turn duration of 3 and a performance check. RunAutotestSession opens
    /// the lobby itself.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunComplexTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Complex test");
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Game/UniqueRandom", "true");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        yield return testService.SetGameOption(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, "False");
        yield return ConfigureRandomFactions(12);

        yield return RunAutotestSession(200, false, true);
    }

    /// <summary>
    /// Fast game speed with animations at 4x, 100 turns with the intro skipped and a turn duration
    /// of 10, and no performance check.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunSlowAITest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Slow AI test");
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Game/AnimationSpeedMultiplier", "4");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        yield return testService.SetGameOption(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, "False");
        yield return ConfigureRandomFactions(8);

        yield return RunAutotestSession(100, true, false, 10);
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestSophons()
    {
        // Each per-faction wrapper only passes a faction identifier to RunFactionFastTest, which
        // fixes that faction in slot 0 and fills the other five slots randomly.
        yield return RunFactionFastTest("FactionSophons");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestCravers()
    {
        yield return RunFactionFastTest("FactionCravers");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestTerrans()
    {
        yield return RunFactionFastTest("FactionTerrans");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestHoratio()
    {
        yield return RunFactionFastTest("FactionHoratio");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVampirilis()
    {
        yield return RunFactionFastTest("FactionVampirilis");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVenetians()
    {
        yield return RunFactionFastTest("FactionVenetians");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestTimeLords()
    {
        yield return RunFactionFastTest("FactionTimeLords");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestUnfallen()
    {
        yield return RunFactionFastTest("FactionUnfallen");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVaulters()
    {
        yield return RunFactionFastTest("FactionVaulters");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestHisshos()
    {
        yield return RunFactionFastTest("FactionMajorHisshos");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestUmbralChoir()
    {
        yield return RunFactionFastTest("FactionUmbralChoir");
    }

    /// <summary>
    /// Puts 12 competitors in a Tiny Ovoid galaxy with clustered spawns, high connectivity and many
    /// minor factions, then plays 49 turns with a performance check.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunCrowdedTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Crowded test");
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Tiny");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Ovoid");
        yield return testService.SetGameSetting("GameSettings/Galaxy/EmpireSpawnMethod", "Clustered");
        yield return testService.SetGameSetting("GameSettings/Galaxy/ConnectivityDensity", "High");
        yield return testService.SetGameSetting("GameSettings/Galaxy/MinorFactionsQuantity", "High");
        yield return testService.SetGameOption(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, "False");
        yield return ConfigureRandomFactions(12);

        yield return RunAutotestSession(49, false, true);
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunBattleTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Battle test");
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "10");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Ovoid");
        // Unlike the other tests, this turns space-battle watching on, since the test waits for
        // BattleScreen to appear later.
        yield return testService.SetGameOption(Prophet.BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, "True");

        // maxEmpire is incremented once per assigned slot, so after these nine calls it is 9 and
        // serves as the empire count for the pairing loop.
        int maxEmpire = 0;
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVaulters");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionTimeLords");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionUnfallen");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVenetians");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVampirilis");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionSophons");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionCravers");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionTerrans");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionHoratio");

        yield return testService.OpenLobbyAndWatchSessionOpening(SessionMode.Host, false);
        yield return testService.StartSession();
        yield return testService.WaitForMainTurnAndSkipCutscene();
        // All AIs are turned off so that only the orders posted by this test change the game.
        yield return testService.ActivateAllAIs(false);

        // Collects arenas that have already hosted a battle so each pair fights at a different
        // node where possible; CreateBattleAndLaunch reads and extends it.
        List<GameNode> usedBattleArenas = new List<GameNode>();
        // Set for the duration of the battles and reset afterwards so encounters proceed without
        // waiting for player input.
        GalaxyEncounter.DoNotWaitForPlayerInput = true;

        // Pairs empires two by two, wrapping with the modulo: with 9 empires i takes 0, 2, 4, 6,
        // 8, giving battles (0,1), (2,3), (4,5), (6,7) and (8,0).
        for (int i = 0; i < maxEmpire; i += 2)
        {
            yield return CreateBattleAndLaunch(i % maxEmpire, (i + 1) % maxEmpire, usedBattleArenas);
        }

        GalaxyEncounter.DoNotWaitForPlayerInput = false;

        yield return testService.CloseSession();
        yield break;
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunGalaxyGenerationTest()
    {
        // Only waits for readiness here; each LaunchGenerationScenario call waits for
        // MainMenuScreen itself, so every scenario must end back at the main menu.
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();

        // First group sweeps galaxy size from Tiny to Gigantic while scaling competitor count,
        // with random shape and density.
        yield return LaunchGenerationScenario("2", "Tiny", "Random", "Random");
        yield return LaunchGenerationScenario("4", "Small", "Random", "Random");
        yield return LaunchGenerationScenario("6", "Normal", "Random", "Random");
        yield return LaunchGenerationScenario("8", "Large", "Random", "Random");
        yield return LaunchGenerationScenario("10", "Huge", "Random", "Random");
        yield return LaunchGenerationScenario("12", "Colossal", "Random", "Random");
        yield return LaunchGenerationScenario("12", "Gigantic", "Random", "Random");

        // Second group fixes 12 competitors and high density and goes through each named galaxy
        // shape.
        yield return LaunchGenerationScenario("12", "Random", "Ovoid", "High");
        yield return LaunchGenerationScenario("12", "Random", "Ring", "High");
        yield return LaunchGenerationScenario("12", "Random", "Disk4", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral2", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral4", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral8", "High");
        yield return LaunchGenerationScenario("12", "Random", "TwinElliptical", "High");

        // Third group varies only density from Low to High, with competitors scaled to match.
        yield return LaunchGenerationScenario("2", "Random", "Random", "Low");
        yield return LaunchGenerationScenario("6", "Random", "Random", "Medium");
        yield return LaunchGenerationScenario("12", "Random", "Random", "High");
    }

    /// <summary>
    /// Sets slots 0 to slotsNumber - 1 to FactionRandom in order; a slotsNumber of zero or less
    /// sets nothing.
    /// </summary>
    private static IEnumerator ConfigureRandomFactions(int slotsNumber)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        for (int index = 0; index < slotsNumber; index++)
        {
            yield return testService.SetSlotFaction(index, "FactionRandom");
        }
        yield break;
    }

    /// <summary>
    /// Shared body of the long-running tests: hosts the lobby, starts the game, hands slot 0 to the
    /// AI for numTurns automated turns of turnDuration each, then checks the game is still usable.
    /// The save and reload steps run only when the game has not ended during the automated turns.
    /// </summary>
    private static IEnumerator RunAutotestSession(int numTurns, bool skipIntro, bool checkPerformance, float turnDuration = 3f)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();

        // Compares the enums by their integer values, so every accessibility level at or below
        // Available makes all downloadable content Available before the lobby opens.
        if ((int)Cyrotor.Unity.Framework.Application.Version.Accessibility <= (int)DownloadableContentAccessibility.Available)
        {
            foreach (DownloadableContent content in downloadableContentService.EnumerableDownloadableContents)
            {
                content.Accessibility = DownloadableContentAccessibility.Available;
            }
        }

        yield return testService.OpenLobbyAndWatchSessionOpening(SessionMode.Host, false);

        yield return testService.StartSession();
        // Empire 0 is the slot that RunFactionFastTest assigns, so this log shows which faction
        // the run actually got.
        Jenkins.Log("Starting test session with faction " + Gui.Game.Empires[0].Faction);

        if (skipIntro)
        {
            yield return testService.WaitForMainTurnAndSkipCutscene();
        }
        else
        {
            yield return testService.WaitForMainTurn();
        }

        Jenkins.Log("Starting autotest for " + numTurns + " turns");

        // Slot 0 is put under AI control only for the automated turns and released afterwards, so
        // the screen and performance checks run with slot 0 no longer under AI.
        yield return testService.ActivateAIOnSlot(0, true);
        yield return testService.LaunchAutoTurn(numTurns, turnDuration);
        yield return testService.ActivateAIOnSlot(0, false);
        // The pauses let the last turn settle before modal windows are hidden; hiding them matters
        // because CheckInGameScreens skips its work while any modal is visible.
        yield return Coroutine.WaitForSeconds(3);

        Gui.GuiService.HideAllModalWindows(false);

        yield return Coroutine.WaitForSeconds(1);

        // If the game ended during the automated turns, the screen check, performance test and
        // save and reload are skipped and only the final CloseSession runs.
        if (testService.IsGameEnded() == false)
        {
            Jenkins.Log("Checking in game screens");
            yield return CheckInGameScreens();

            // With these values, a 30 second sample must produce at least 600 frames to reach 20
            // FPS, and more than 2 gen-0 collections fails the run.
            float samplingDuration = 30;
            float minimumFramerate = 20;
            int maxGarbageCollections = 2;

            if (checkPerformance)
            {
                Jenkins.Log("Checking performance for {0} seconds, required framerate {1}FPS, max allowed garbage collections : {2}", samplingDuration.ToString("F0"), minimumFramerate.ToString("F0"), maxGarbageCollections);
                yield return RunPerformanceTest(samplingDuration, minimumFramerate, maxGarbageCollections);
            }

            Jenkins.Log("Quicksaving");
            // Quicksave, close, then reload the last save checks that the saved game loads back
            // into a main turn; the reloaded session is the one closed at the end.
            yield return testService.QuickSave();

            Jenkins.Log("Closing session");
            yield return testService.CloseSession();

            Jenkins.Log("Loading last save");
            yield return testService.WaitForWindow("MainMenuScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.LoadLastSave();
            yield return testService.WaitForMainTurn();
            yield return Coroutine.WaitForSeconds(1);
        }

        Jenkins.Log("Closing session");
        yield return testService.CloseSession();
    }

    /// <summary>
    /// Order matters: all six slots are set to FactionRandom first, then slot 0 is overwritten with
    /// the requested faction; the reverse order would leave slot 0 random.
    /// </summary>
    private static IEnumerator RunFactionFastTest(string factionName)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();

        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for Faction({0}) test", factionName);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "6");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Game/AnimationSpeedMultiplier", "4");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Normal");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        yield return testService.SetGameOption(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, "False");

        yield return ConfigureRandomFactions(6);
        yield return testService.SetSlotFaction(0, factionName);

        // 49 automated turns without skipping the intro, with the default turn duration of 3 and a
        // performance check.
        yield return RunAutotestSession(49, false, true);
    }

    /// <summary>
    /// Opens each main in-game screen with one-second pauses, but only when no modal is showing and
    /// the view is normal; otherwise it logs and returns without opening anything.
    /// </summary>
    private static IEnumerator CheckInGameScreens()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        IGuiGameWindowService    guiGameWindowService = Gui.GuiGameWindowService;

        if (guiGameWindowService.IsAnyModalVisible == false && guiGameWindowService.IsInNormalView == true)
        {
            yield return testService.OpenWindow("EmpireScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("SenateScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("EconomyScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("TechnologyScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("MilitaryScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("NarrativeScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("AcademyScreen");
            yield return Coroutine.WaitForSeconds(1);
            yield return testService.OpenWindow("DiplomacyScreen");
            yield return Coroutine.WaitForSeconds(1);
            // Only DiplomacyScreen is hidden explicitly at the end.
            yield return testService.HideWindow("DiplomacyScreen");
            yield return Coroutine.WaitForSeconds(1);
        }
        else
        {
            Jenkins.Log("We can't check In Game Screens because we are not in normal view or a modal is already opened.");
        }

        yield break;
    }

    /// <summary>
    /// Picks an arena visible to both empires, spawns a fleet for each there, quicksaves, declares
    /// war, orders the attacker's last fleet to attack, submits every group setup of the first
    /// encounter in Setup state, then cycles the battle camera until BattleScreen hides.
    /// </summary>
    private static IEnumerator CreateBattleAndLaunch(int attackerIndex, int defenderIndex, List<GameNode> battleArenas)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        // Switches control to the attacker before anything else, so orders posted here come from
        // the attacking empire's player controller.
        yield return testService.SwitchToEmpire(attackerIndex);
        Game game = Game.GetGame();
        Empire attackerEmpire = game.Empires[attackerIndex];
        Empire defenderEmpire = game.Empires[defenderIndex];

        Jenkins.Log("Preparing battle between empire " + attackerIndex + "(" + attackerEmpire.Faction.Name + ") and empire " + defenderIndex + "(" + defenderEmpire.Faction.Name + ")");
        GameNode[] gameNodes = game.Galaxy.GameNodes;
        // Find interesting arena
        int availableGamesNodesNumber = 0;
        // Counts nodes that neither empire finds invisible; this count is compared with how many
        // arenas have been used so far.
        for (int iter = 0; iter < gameNodes.Length; iter++)
        {
            if (!gameNodes[iter].Visibility.IsInvisible(attackerEmpire)
                && !gameNodes[iter].Visibility.IsInvisible(defenderEmpire))
            {
                availableGamesNodesNumber++;
            }
        }

        // When fewer shared-visible nodes exist than arenas already used, the history is cleared
        // so earlier arenas can be chosen again. For example, with 3 visible nodes and 4 used
        // arenas the list is emptied.
        if (availableGamesNodesNumber < battleArenas.Count)
        {
            battleArenas.Clear();
        }

        GameNode selectedArena = null;
        // Takes the first node, in GameNodes order, that both empires can see and that has not
        // hosted a battle yet.
        for (int iter = 0; iter < gameNodes.Length; iter++)
        {
            if (!gameNodes[iter].Visibility.IsInvisible(attackerEmpire)
                 && !gameNodes[iter].Visibility.IsInvisible(defenderEmpire)
                 && !battleArenas.Contains(gameNodes[iter]))
            {
                selectedArena = gameNodes[iter];
                break;
            }
        }

        // The test stops here if no suitable node was found, before any fleets are spawned.
        Assert.IsNotNull(selectedArena);
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(selectedArena.GalaxyPosition);

        if (selectedArena is StarSystemNode)
        {
            StarSystemNode starSystemNode = selectedArena as StarSystemNode;

            Jenkins.Log("Selected Arena: {0} ({1})", selectedArena.LocalizedName, starSystemNode.Type.ToString());
        }
        else
        {
            Jenkins.Log("Selected Arena: {0}", selectedArena.LocalizedName);
        }

        // Recorded before the fleets spawn so the next pair avoids this node.
        battleArenas.Add(selectedArena);

        Jenkins.Log("Spawning fleets");
        // Create an attacker fleet
        yield return SpawnShips(attackerEmpire, selectedArena);
        yield return SpawnShips(defenderEmpire, selectedArena);
        // Saved after both fleets exist and before war is declared.
        yield return testService.QuickSave();

        Jenkins.Log("Starting war");
        // Force diplomatic state to be war
        OrderChangeDiplomaticRelationState orderDeclareWar = new OrderChangeDiplomaticRelationState(attackerIndex, defenderIndex, DiplomaticRelationState.Names.Major.War, false);
        yield return PostOrder(orderDeclareWar);

        EntityActionDefinition attackDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
        DepartmentOfDefense departmentOfDefense = attackerEmpire.GetAgency<DepartmentOfDefense>();
        // Uses the last entry of the attacker's fleet list as the attacking fleet.
        Fleet attackFleet = departmentOfDefense.Fleets[departmentOfDefense.Fleets.Count - 1];
        List<FailureInfo> failures = new List<FailureInfo>();
        EntityActionContext context = attackDefinition.GetAvailableContext(attackFleet, failures);
        // Without an available context the battle cannot be ordered, so the collected failure
        // reasons are logged and this battle is abandoned; RunBattleTest still moves on to the
        // next pair.
        if (context == null)
        {
            Game.LogError("Failed to retrieve a valid AttackFleetAction context for BattleTest: {0}", FailureInfo.Format(failures));
            yield break;
        }

        Jenkins.Log("Starting battle");
        Order order = new OrderEntityAction(attackerIndex, attackDefinition, attackFleet, context);
        yield return PostOrder(order);

        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        Jenkins.Log("Submitting encounter information");
        // Handles only the first encounter found in Setup state: each of its groups is set to
        // manual mode and its current setup is submitted unchanged, then the loop stops.
        foreach (Encounter encounter in encounterRepository.Encounters)
        {
            if (encounter.State == EncounterState.Setup)
            {
                foreach (EncounterGroup encounterGroup in encounter.Groups)
                {
                    OrderSetEncounterContendersMode orderSetContenderMode = new OrderSetEncounterContendersMode(encounter.GUID, encounterGroup.Index, encounterGroup.Leader.Empire.Index, EncounterMode.Manual);
                    yield return PostOrder(orderSetContenderMode);

                    OrderSubmitEncounterGroupSetup orderSubmitSetup = new OrderSubmitEncounterGroupSetup(encounter.GUID, encounterGroup.Index, encounterGroup.Setup, false);
                    yield return PostOrder(orderSubmitSetup);
                }
                break;
            }
        }
        Jenkins.Log("Battle validated");
        yield return testService.WaitForWindow("BattleScreen");
        Jenkins.Log("Battle started");
        // Lets the battle run for 15 seconds before the camera is exercised.
        yield return Coroutine.WaitForSeconds(15);

        BattleScreen battleScreen = Gui.GuiService.GetWindow<BattleScreen>(true);
        int passthrough = 1;
        // Sends camera modes 1, 2 and then 0 to the BattleScreen object by message, with two
        // seconds between each.
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", passthrough);
        yield return Coroutine.WaitForSeconds(2);
        passthrough = 2;
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", passthrough);
        yield return Coroutine.WaitForSeconds(2);
        passthrough = 0;
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", passthrough);
        yield return Coroutine.WaitForSeconds(2);
        // Scan view is toggled twice so it ends in the state it started in, then the test waits
        // for the battle screen to close.
        Gui.GuiGameWindowService.ToggleScanView();
        yield return Coroutine.WaitForSeconds(3);
        Gui.GuiGameWindowService.ToggleScanView();
        yield return testService.WaitForWindowHide("BattleScreen");
        Jenkins.Log("Battle ended");
        yield return Coroutine.WaitForSeconds(1);
    }

    /// <summary>
    /// Builds a fleet from design names made by stripping the leading "Faction" from the faction
    /// name, for example FactionVaulters gives Vaulters_SmallAttack. A faction name shorter than
    /// seven characters would make Remove throw.
    /// </summary>
    static IEnumerator SpawnShips(Empire empire, GameNode arena)
    {
        string factionName = empire.Faction.Name;
        factionName = factionName.Remove(0, "Faction".Length);

        // 1 + 4 + 2 + 2 + 2 gives 11 ships for every faction, and Vampirilis also gets one
        // Mothership for 12.
        Dictionary<StaticString, int> shipsAndAmounts = new Dictionary<StaticString, int>();
        shipsAndAmounts.Add((StaticString)(factionName + "_SmallAttack"), 1);
        shipsAndAmounts.Add((StaticString)(factionName + "_SmallSupport"), 4);
        shipsAndAmounts.Add((StaticString)(factionName + "_MediumAttack"), 2);
        shipsAndAmounts.Add((StaticString)(factionName + "_MediumDefense"), 2);
        shipsAndAmounts.Add((StaticString)(factionName + "_LargeCarrier_FBAutotest"), 2);
        if (factionName == "Vampirilis")
        {
            shipsAndAmounts.Add((StaticString)(factionName + "_Mothership"), 1);
        }

        Order orderCreateFleet;
        // The fleet is created at the arena's node position on behalf of the given empire's index.
        orderCreateFleet = new OrderCreateFleetFromShipDesignName(empire.Index, arena.NodePosition, shipsAndAmounts);
        yield return PostOrder(orderCreateFleet);
    }

    /// <summary>
    /// Generates one galaxy from the given settings, logs the requested values next to what the
    /// session reports, reaches the first main turn and closes back to the menu. Settings are
    /// passed as strings exactly as SetGameSetting expects them.
    /// </summary>
    private static IEnumerator LaunchGenerationScenario(string competitors, string galaxySize, string galaxyShape, string galaxyDensity)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();

        yield return testService.WaitForWindow("MainMenuScreen");

        Jenkins.Log("Configuring game settings for galaxy generation: Competitors={0}, Galaxy Size={1}, GalaxyShape={2}, GalaxyDensity={3}",
            competitors, galaxySize, galaxyShape, galaxyDensity);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", competitors);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", galaxySize);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", galaxyShape);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyDensity", galaxyDensity);

        yield return testService.OpenLobbyAndWatchSessionOpening(SessionMode.Host, false);
        yield return Coroutine.WaitForSeconds(1);

        ISessionService sessionService = Services.GetService<ISessionService>();
        Gui.AssertNotNull(sessionService);
        // The session is captured before StartSession, then read afterwards for its lobby data;
        // the cast gives null if the session is not a Session.
        Session session = sessionService.Session as Session;

        yield return testService.StartSession();

        // Competitor count is logged as requested, while size, shape and density come from the
        // session's lobby data, so the log shows what the session holds next to what was asked.
        Jenkins.Log("Effective settings: Competitors={0}, Galaxy Size={1}, GalaxyShape={2}, GalaxyDensity={3}",
            competitors,
            session.GetLobbyData(LobbyData.WorldSettings.GalaxySize),
            session.GetLobbyData(LobbyData.WorldSettings.GalaxyShape),
            session.GetLobbyData(LobbyData.WorldSettings.GalaxyDensity));

        // AIs are turned off before waiting for the main turn and skipping the cutscene.
        yield return testService.ActivateAllAIs(false);
        yield return testService.WaitForMainTurnAndSkipCutscene();
        yield return Coroutine.WaitForSeconds(2);
        yield return testService.CloseSession();

        Jenkins.Log("Generation successful");
        yield return null;
    }

    /// <summary>
    /// Samples for at least samplingDuration seconds, counting rendered frames and gen-0 garbage
    /// collections, and fails the test if FPS is below the minimum or too many collections
    /// occurred.
    /// </summary>
    static IEnumerator RunPerformanceTest(float samplingDuration, float minExpectedFramerate, int maxGarbageCollections)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();

        counter = new HighPerformanceCounter();
        int numFrames = Time.frameCount;
        int numGarbageCollections = System.GC.CollectionCount(0);
        DateTime beforeTurn = DateTime.Now;
        // Starts near zero; the loop then polls wall-clock time each frame until the duration is
        // reached.
        float time = (float)(DateTime.Now - beforeTurn).TotalSeconds;

        while (time < samplingDuration)
        {
            time = (float)(DateTime.Now - beforeTurn).TotalSeconds;
            yield return null;
        }

        counter.Stop();

        numFrames = Time.frameCount - numFrames;
        numGarbageCollections = System.GC.CollectionCount(0) - numGarbageCollections ;

        // Uses the last elapsed time measured in the loop, which is at least samplingDuration, so
        // 650 frames over 30.2 seconds gives about 21.5 FPS, a pass against 20.
        float fps = numFrames / time;
        Jenkins.Log("Performance test complete in {0} seconds, framerate {1} FPS, garbage collections : {2}", time.ToString("F0"), fps.ToString("F0"), numGarbageCollections);

        if (fps < minExpectedFramerate)
            Assert.Fail("Framerate is too low: {0}FPS, while {1}FPS was expected", fps.ToString("F0"), minExpectedFramerate.ToString("F0"));

        // Only gen-0 collections are counted; three or more in the sample fails with the default
        // limit of 2.
        if (numGarbageCollections > maxGarbageCollections)
            Assert.Fail("Too many garbage collections in {0} seconds: {1} garbage collections detected ", time.ToString("F0"), numGarbageCollections);
    }

    /// <summary>
    /// Posts one order through the active player controller and waits in two stages: first until
    /// OnOrderProcessed clears the flag, polling every four frames, then until the game server
    /// reports no pending orders.
    /// </summary>
    static IEnumerator PostOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

        // Set before PostOrder is called so that a callback coming during the call is not
        // overwritten afterwards.
        isExecutingAnOrder = true;
        Ticket ticket = null;
        playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, OnOrderProcessed);

        while (isExecutingAnOrder == true)
        {
            yield return Coroutine.WaitForNumberOfFrames(4);
        }

        // Wait for all pending orders and resulting order to be processed, in particular encounter submission
        ISessionService sessionService = Services.GetService<ISessionService>();
        Session session = sessionService.Session as Session;
        GameServer gameServer = session.GameServer as GameServer;
        // The second wait covers orders that follow from the posted one, such as encounter
        // submission, so callers see their effects once PostOrder completes.
        while (gameServer.HasPendingOrders == true)
        {
            Jenkins.Log("Waiting for all orders to be processed...");
            yield return Coroutine.WaitForNumberOfFrames(4);
        }
    }

    /// <summary>
    /// Ticket callback for PostOrder: any result other than Processed is logged as an error but
    /// still clears the flag, so a rejected order does not leave PostOrder waiting forever.
    /// </summary>
    private static void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            Game.LogError("{0} was {1}", e.Order.GetType(), e.Result);
        }

        isExecutingAnOrder = false;
    }
}
