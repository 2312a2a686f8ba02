/*
 * Gathers what a ground-battle panel shows: the attacker, its displayed empire, the defending
 * colonized system, a spawn report and an optional battle report. One constructor copies these
 * from a GroundBattle. The other builds a preview from a fleet and a defender, which leaves
 * AttackerFleetGUID at its default. The amount getters read final values from the battle report
 * when there is one, and initial values from the spawn report otherwise.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Session;

public class GuiGroundBattle : IGroundBattleInfoProvider
{
    public GuiGroundBattle(GroundBattle groundBattle)
    {
        this.Attacker = groundBattle.AttackerEmpire;
        this.DisplayedAttacker = groundBattle.DisplayedAttackerEmpire;
        this.AttackerFleetGUID = groundBattle.AttackerFleetGUID;
        this.Defender = groundBattle.DefenderColonizedStarSystem;
        this.SpawnReport = groundBattle.SpawnReport;
        this.BattleReport = groundBattle.BattleReport;
        this.IsPreview = false;
    }

    public GuiGroundBattle(Fleet fleet, ColonizedStarSystem defender, GroundBattleSpawnReport spawnReport, GroundBattleBattleReport battleReport = null, bool preview = true)
    {
        this.Attacker = fleet.Empire;
        this.DisplayedAttacker = fleet.DisplayedEmpire;
        this.Defender = defender;
        this.SpawnReport = spawnReport;
        this.BattleReport = battleReport;
        this.IsPreview = preview;
    }

    public GameEntityGUID AttackerFleetGUID { get; private set; }
    public Empire Attacker { get; private set; }
    public Empire DisplayedAttacker { get; private set; }
    public ColonizedStarSystem Defender { get; private set; }
    public GroundBattleSpawnReport SpawnReport { get; private set; }
    public GroundBattleBattleReport BattleReport { get; private set; }
    /// <summary>
    /// The battle report is not required, since previews may have none.
    /// </summary>
    public bool IsValid { get { return this.Attacker != null && this.DisplayedAttacker != null && this.Defender != null && this.SpawnReport != null; } }
    private bool IsPreview { get; set; }
    /// <summary>
    /// The interface list holds only this instance; it is added on the first read and reused
    /// afterward.
    /// </summary>
    List<GuiGroundBattle> guiGroundBattlesCache = new List<GuiGroundBattle>();

    List<GuiGroundBattle> IGroundBattleInfoProvider.GuiGroundBattles
    {
        get
        {
            if (guiGroundBattlesCache.Count == 0)
                guiGroundBattlesCache.Add(this);
            return guiGroundBattlesCache;
        }
    }

    public string GetManpowerAmountToShow(GroundBattleOpponent opponent)
    {
        if (this.BattleReport != null)
        {
            // Final manpower is floored before display, e.g. 12.9 shows as "12".
            return Math.Floor(BattleReport.OpponentFinalManPowers[(int)opponent]).ToString(); ;
        }
        else
        {
            float value = this.SpawnReport.OpponentInitManPowers[(int)opponent];
            return Math.Floor(value).ToString();
        }
    }

    public string GetTroopTypeAmountToShow(GroundBattleOpponent opponent, GroundBattleTroopType troopType)
    {
        Empire empire;
        bool isLocal;
        bool isEmpirePlayer;
        if (opponent == GroundBattleOpponent.Attacker)
        {
            // On affiche l'Empire maquillé pour l'attaquant
            empire = DisplayedAttacker;
            // Ownership is judged by the real attacker, while the troop is built with the
            // displayed one.
            isLocal = Attacker == Gui.PlayerEmpire;
            isEmpirePlayer = true;
        }
        else
        {
            // The defender side uses the real empire of the star system.
            empire = Defender.Empire;
            isLocal = Defender.Empire == Gui.PlayerEmpire;
            isEmpirePlayer = false;
        }

        GuiTroop guiTroop = new GuiTroop(empire, troopType, isEmpirePlayer, isLocal);
        // Troop types the empire has not unlocked show "-" instead of a count.
        if (!guiTroop.IsUnlocked())
        {
            return "-";
        }

        if (this.BattleReport != null)
        {
            // Counts come from the last round of the battle report.
            return BattleReport.Rounds[BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[(int)opponent].Array[(int)troopType].ToString();
        }
        else
        {
            // The spawn report is indexed by opponent, then by troop type.
            return this.SpawnReport.OpponentTroopTypeInitCounts[(int)opponent][(int)troopType].ToString();
        }
    }
}
