/*
 * Test harness that waits frame by frame until the runtime and pool services and three viewer
 * databases can be found, plus the audio service when useAudioManager is set, then spawns the
 * viewer prefab and runs a battle in it. The battle comes either from the serialized battleReport
 * or from a synthetic one-round duel built from overrideData. LaunchViewer is the single entry
 * point: it is reached from Start, from the R key and from the viewer's OnExited event, and it
 * tears down any current viewer first, so the battle replays in a loop. Space and keypad plus
 * change Time.timeScale to pause or speed up playback.
 */
using Cyrotor;
using Cyrotor.Unity.Framework; 
using Cyrotor.Unity.Runtime;
using System;
using System.Collections;
using Cyrotor.Unity.Simulation.GroundBattle;
using UnityEngine;

public class GroundBattleViewerTester : MonoBehaviour
{
    [SerializeField]
    private GameObject viewerPrefab;
    [SerializeField]
    private GroundBattleBattleReport battleReport;
    [SerializeField]
    private BattleReportOverrideData overrideData;
    [SerializeField]
    private GroundBattleOpponent viewingOpponent;
    [SerializeField]
    private bool useAudioManager = true;
    [SerializeField]
    private string[] formationNames;
    
    /// <summary>
    /// When overrideBattleReport is set, battleReport is ignored and each side gets one troop of
    /// its chosen type and affinity; a miss flag means that side deals no damage in the single
    /// round.
    /// </summary>
    [Serializable] 
    public class BattleReportOverrideData
    {
        public bool overrideBattleReport;
        public string attackerAffinity;
        public string defenderAffinity;
        public GroundBattleTroopType attackerTroopType;
        public GroundBattleTroopType defenderTroopType;
        public bool attackerMiss;
        public bool defenderMiss;
    }

    /// <summary>
    /// Set only at the end of Start, so LaunchViewer does nothing while dependencies are still
    /// loading, for example if R is pressed early.
    /// </summary>
    private bool isReady;
    private GroundBattleViewer viewer;

    /// <summary>
    /// Each wait runs in turn and yields one frame per failed lookup, so the viewer is launched
    /// only once every listed service and database has been found.
    /// </summary>
    private IEnumerator Start()
    {
        while (Services.GetService<IRuntimeService>() == null)
        {
            yield return null;
        }

        while (Services.GetService<IGameObjectPoolService>() == null)
        {
            yield return null;
        }

        while (Databases.GetDatabase<GroundBattleViewerConfig>(false) == null)
        {
            yield return null;
        }

        while (Databases.GetDatabase<GroundBattleUnitConfig>(false) == null)
        {
            yield return null;
        }

        while (Databases.GetDatabase<GroundBattleFormationDefinition>(false) == null)
        {
            yield return null;
        }

        // The audio service is waited for only when useAudioManager is set; otherwise the viewer
        // starts without checking for it.
        if (useAudioManager)
        {
            while (Services.GetService<Cyrotor.Unity.Audio.IAudioService>() == null)
            {
                yield return null;
            }
        }

        this.isReady = true;

        this.LaunchViewer();
    }

    private void ExitViewer()
    {
        if (viewer != null)
        {
            viewer.Exit(false);

            Destroy(viewer.gameObject);
        }
    }

    private void LaunchViewer()
    {
        if (!isReady)
        {
            return;
        }

        if (viewer != null)
        {
            ExitViewer();
        }

        // The prefab must carry a GroundBattleViewer component, because the result of GetComponent
        // is used below without a null check.
        var viewerGO = Instantiate(viewerPrefab, Vector3.zero, Quaternion.identity);

        viewer = viewerGO.GetComponent<GroundBattleViewer>();

        // Subscribing here is what restarts the battle when the viewer exits, giving an endless
        // replay.
        viewer.OnExited += GroundBattleViewer_OnExited;

        if (overrideData.overrideBattleReport)
        {
            var br = BuildOverrideReport();
            viewer.PrepareBattle(br, viewingOpponent, null, formationNames);
        }
        else
        {
            viewer.PrepareBattle(battleReport, viewingOpponent, null, formationNames);
        }
        
        // PrepareBattle is called before RunBattle on every launch, whichever report source is
        // used.
        viewer.RunBattle(true);
    }

    private void GroundBattleViewer_OnExited(object sender, GroundBattleViewerExitedEventArgs args)
    {
        // The handler is detached from the exiting viewer before the relaunch, so that instance no
        // longer calls LaunchViewer.
        viewer.OnExited -= GroundBattleViewer_OnExited;

        LaunchViewer();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            LaunchViewer();
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Any positive scale becomes 0 and 0 becomes 1, so pausing at 10x and pressing Space
            // again resumes at 1x.
            Time.timeScale = Time.timeScale > 0 ? 0 : 1;
        }

        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Above 1 goes back to 1, anything else goes to 10, so pressing plus while paused
            // (scale 0) also resumes, at 10x.
            Time.timeScale = Time.timeScale > 1 ? 1 : 10;
        }
    }

    /// <summary>
    /// Sizes the per-opponent arrays by the number of GroundBattleOpponent names and the per-troop
    /// arrays by the number of GroundBattleTroopType names, but reads the two-element miss and
    /// indices arrays by opponent index. The enum therefore needs exactly two opponents, with the
    /// attacker at 0 to match miss and types. Troop type values must also run 0 to count-1, since
    /// they are used directly as array indices.
    /// </summary>
    private GroundBattleBattleReport BuildOverrideReport()
    {
        var br = new GroundBattleBattleReport();

        // Each side gets one population entry of count 1 carrying its override affinity.
        br.AttackerPopulations.Add(new GroundBattleBattleReportPopulationCount {Affinity = overrideData.attackerAffinity, Count = 1});
        br.DefenderPopulations.Add(new GroundBattleBattleReportPopulationCount { Affinity = overrideData.defenderAffinity, Count = 1 });

        var opponents = Enum.GetNames(typeof(GroundBattleOpponent));
        var troopTypes = Enum.GetNames(typeof(GroundBattleTroopType));

        var miss = new bool[] { overrideData.attackerMiss, overrideData.defenderMiss };

        var types = new GroundBattleTroopType[] {overrideData.attackerTroopType, overrideData.defenderTroopType};
        // Each side's troop type value becomes an index into the per-troop-type arrays built
        // below.
        var indices = new int[types.Length];

        for (var i = 0; i < types.Length; i++)
        {
            indices[i] = (int) types[i];
        }

        br.OpponentInitManPowers = new float[opponents.Length];
        br.OpponentTotalManPowers = new float[opponents.Length];
        br.OpponentManPowerLimits = new float[opponents.Length];
        br.OpponentManpowerLimitsFromGhosts = new float[opponents.Length];
        br.OpponentInitFleetManPowers = new float[opponents.Length];
        br.OpponentInitPopulationManPowers = new float[opponents.Length];
        br.OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponents.Length];
        br.OpponentTroopTypeBombardmentCasualties = new GroundBattleBattleReportUnitCounts[opponents.Length];
        br.OpponentFinalManPowers = new float[opponents.Length];
        br.OpponentFinalFleetManPowers = new float[opponents.Length];
        br.OpponentFinalPopulationManPowers = new float[opponents.Length];
        br.OpponentTotalTroopDamage = new float[opponents.Length][];
        br.OpponentTotalTroopBonusDamage = new float[opponents.Length][];
        br.OpponentBombardmentDamageDealt = new float[opponents.Length];

        // Both sides start at manpower 100 with limit 100 and exactly one troop, of their chosen
        // type.
        for (var i = 0; i < opponents.Length; i++)
        {
            br.OpponentTotalManPowers[i] = 100;
            br.OpponentManPowerLimits[i] = 100;

            br.OpponentTroopTypeInitCounts[i].Array = new int[troopTypes.Length];
            br.OpponentTroopTypeInitCounts[i].Array[indices[i]] = 1;

            br.OpponentTotalTroopDamage[i] = new float[troopTypes.Length];
            br.OpponentTotalTroopBonusDamage[i] = new float[troopTypes.Length];
        }

        for (var i = 0; i < opponents.Length; i++)
        {
            br.OpponentInitManPowers[i] = 100;
            // A side keeps 100 only if the other side missed. For example, attackerMiss true and
            // defenderMiss false gives an attacker final of miss[1] false → 0 and a defender final
            // of miss[0] true → 100. If neither misses, both end at 0.
            br.OpponentFinalManPowers[i] = miss[1 - i] ? 100 : 0;
        }
        
        br.RoundsCount = 1;
        br.Rounds = new GroundBattleBattleReportRound[1];
        br.Rounds[0] = new GroundBattleBattleReportRound();

        br.Rounds[0].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponents.Length];
        br.Rounds[0].OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[opponents.Length];
        br.Rounds[0].OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[opponents.Length];

        for (var o = 0; o < opponents.Length; o++)
        {
            br.OpponentTroopTypeBombardmentCasualties[o].Array = new int[troopTypes.Length];

            br.Rounds[0].OpponentTroopTypeInitCounts[o].Array = new int[troopTypes.Length];
            br.Rounds[0].OpponentTroopTypeFinalCounts[o].Array = new int[troopTypes.Length];
            br.Rounds[0].OpponentTroopTypeInflictedDamages[o].Array = new GroundBattleBattleReportUnitDamages[troopTypes.Length];

            for (var t = 0; t < troopTypes.Length; t++)
            {
                br.OpponentTroopTypeBombardmentCasualties[o].Array[t] = 0;

                // The round's starting counts are copied from the report totals, so each side
                // again shows one troop at its chosen index.
                br.Rounds[0].OpponentTroopTypeInitCounts[o].Array[t] = br.OpponentTroopTypeInitCounts[o].Array[t];
                // Uses the same rule as final manpower: counts are 1 when the opposing side missed
                // and 0 otherwise.
                br.Rounds[0].OpponentTroopTypeFinalCounts[o].Array[t] = miss[1 - o] ? 1 : 0;
                // Each troop type gets a row with one damage slot per target troop type.
                br.Rounds[0].OpponentTroopTypeInflictedDamages[o].Array[t].Array = new float[troopTypes.Length];
            }

            // A side that hits deals 100 damage from its own type to the opponent's type, which
            // matches the opponent's manpower falling from 100 to 0. For example, attacker index 2
            // against defender index 0 sets [0].Array[2].Array[0].
            if (!miss[o])
            {
                br.Rounds[0].OpponentTroopTypeInflictedDamages[o].Array[indices[o]].Array[indices[1 - o]] = 100;
            }
        }

        br.IsFinished = true;

        return br;
    }
}
