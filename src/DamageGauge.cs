/*
 * Builds a stacked damage gauge from one side's damage: effective, absorbed and, if enabled,
 * missed damage. The first Refresh sums flotilla and citadel properties of two encounter groups,
 * fills reusable GuiDamageData lists, and stores totals in fields. RefreshEffectiveDamage,
 * RefreshAbsorbedDamage and RefreshMissedDamage then read those fields to size their sections. The
 * second Refresh reads a ground battle report and rebuilds only the effective cells. Each cell's
 * share of its section is sized by DamageGaugeCell.Refresh, relative to the total passed to it.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//
// The View of the IonWave Damage Gauge, containing the list of all the IonWave Damage types applied by an EncounterGroup
//
public class DamageGauge : GuiBehaviour
{
    /// <summary>
    /// Joined with a GroundBattleTroopType name or "Bombardment" to form the GUI element names
    /// looked up in the ground battle Refresh.
    /// </summary>
    public static readonly string DamageAppliedByPrefix = "DamageAppliedBy";

    public Transform DamageGaugeCellPrefab;

    public AgeTransform MainContentTable;

    public AgeTransform EffectiveDamageGroup;
    public AgeTransform EffectiveDamageCells;
    public AgePrimitiveImage EffectiveDamageSeparator;

    public AgeTransform AbsorbedDamageGroup;
    public AgeTransform AbsorbedDamageCells;

    public AgeTransform MissedDamageGroup;

    /// <summary>
    /// Both lists are kept across calls and cleared at the start of each refresh, so old entries
    /// never carry over.
    /// </summary>
    private List<GuiDamageData> effectiveDamageDatas = new List<GuiDamageData>();
    private List<GuiDamageData> absorbedDamageDatas = new List<GuiDamageData>();
    /// <summary>
    /// Totals written by Refresh and read afterwards by the section helpers and cell callbacks, so
    /// those helpers must run only after Refresh has recomputed them.
    /// </summary>
    private float totalEffectiveDamage;
    private float totalDamageRatio;
    private float totalShotSent;
    private float totalHitSent;
    private float hitRatio;
    private float totalAbsorbedDamage;
    private float totalDamageSent;

    public float TotalEffectiveDamage
    {
        get { return totalEffectiveDamage; }
    }

    private EncounterGroup MyEncounterGroup { get; set; }

    private EncounterGroup OpponentEncounterGroup { get; set; }

    // true iff missed damage should be displayed
    private bool ShowMissedDamage { get; set; }

    // The tooltip suffix to display at the end of the damage tooltips
    private string TooltipSuffix { get; set; }


    //
    // Helper function getting the sum of a flotilla property of an entire encounter group
    //
    public static float GetFlotillasPropertyValue(EncounterGroup encounterGroup, StaticString propertyName)
    {
        // Starts at zero, so a group with no flotillas contributes 0 rather than failing.
        float result = 0f;
        for (int i = 0; i < encounterGroup.Flotillas.Length; i++)
        {
            result += encounterGroup.Flotillas[i].GetPropertyValue(propertyName);
        }

        return result;
    }

    public void Refresh(EncounterGroup myEncounterGroup, EncounterGroup opponentEncounterGroup, bool showMissedDamage, string tooltipSuffix)
    {
        // These properties must be set before any AddDamageData call, because AddDamageData reads
        // MyEncounterGroup, OpponentEncounterGroup and TooltipSuffix.
        this.MyEncounterGroup = myEncounterGroup;
        this.OpponentEncounterGroup = opponentEncounterGroup;
        this.ShowMissedDamage = showMissedDamage;
        this.TooltipSuffix = tooltipSuffix;

        effectiveDamageDatas.Clear();

        float fromCitadels = 0f;
        float fromCitadelsFromOpponent = 0f;
        float totalShotSentFromCitadels = 0f;
        float totalHitSentFromCitadels = 0f;

        // First: gather the damage from the citadels
        for (int i = 0; i < MyEncounterGroup.Citadels.Count; i++)
        {
            EncounterCitadel citadel = MyEncounterGroup.Citadels[i];
            float citadelDamage = citadel.GetPropertyValue(SimulationProperties.Flotilla.DamageApplied);
            // Each citadel gets its own entry with a critical value of 0, unlike flotilla entries,
            // which carry a critical sum.
            effectiveDamageDatas.Add(new GuiDamageData("DamageAppliedByCitadel", citadelDamage, 0, MyEncounterGroup, OpponentEncounterGroup, TooltipSuffix));
            fromCitadels += citadelDamage;
            totalShotSentFromCitadels += citadel.GetPropertyValue(SimulationProperties.Flotilla.TotalShotSent);
            totalHitSentFromCitadels += citadel.GetPropertyValue(SimulationProperties.Flotilla.TotalHitSent);
        }

        for (int i = 0; i < OpponentEncounterGroup.Citadels.Count; i++)
        {
            // Only the opponent citadels' applied damage is needed here, as part of the opponent
            // total used for totalDamageRatio.
            fromCitadelsFromOpponent += OpponentEncounterGroup.Citadels[i].GetPropertyValue(SimulationProperties.Flotilla.DamageApplied);
        }

        // Then: gather all the damage from the flotillas
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByRailgun);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByKinetic);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByMissile);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByLaser);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByBeam);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByFighter);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByBomber);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByAOE);

        // Cells are later sized against this total (flotilla DamageApplied plus citadels), not
        // against the sum of the listed entries.
        totalEffectiveDamage = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.DamageApplied) + fromCitadels;
        float totalEffectiveDamageFromOpponent = GetFlotillasPropertyValue(OpponentEncounterGroup, SimulationProperties.Flotilla.DamageApplied) + fromCitadelsFromOpponent;
        // The side that dealt more fills the full gauge height, and the weaker side is scaled
        // down. For example, 50 against 200 gives a ratio of 0.25, while 300 against 200 gives 1.
        // If the opponent total is 0, the first branch already applies.
        if (totalEffectiveDamage >= totalEffectiveDamageFromOpponent)
        {
            totalDamageRatio = 1f;
        }
        else
        {
            totalDamageRatio = Mathf.Clamp01(totalEffectiveDamageFromOpponent > 0 ? totalEffectiveDamage / totalEffectiveDamageFromOpponent : 1f);
        }

        totalShotSent = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.TotalShotSent) + totalShotSentFromCitadels;
        totalHitSent = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.TotalHitSent) + totalHitSentFromCitadels;

        // Misses only shrink the hit part when ShowMissedDamage is set; otherwise hitRatio is 1.
        // For example, 10 shots and 8 hits with missed damage shown gives 0.8.
        hitRatio = Mathf.Clamp01((totalShotSent > 0 && ShowMissedDamage) ? totalHitSent / totalShotSent : 1f);

        // Gather the absorbed damage
        absorbedDamageDatas.Clear();
        AddDamageData(absorbedDamageDatas, SimulationProperties.Flotilla.DamageAppliedAbsorbedByHullPlating);
        AddDamageData(absorbedDamageDatas, SimulationProperties.Flotilla.DamageAppliedAbsorbedByShield);

        // The absorbed total is taken from the list entries, so a type skipped by AddDamageData
        // adds nothing to it.
        totalAbsorbedDamage = 0;
        for (int i = 0; i < absorbedDamageDatas.Count; i++)
        {
            totalAbsorbedDamage += absorbedDamageDatas[i].Value;
        }
        totalDamageSent = totalEffectiveDamage + totalAbsorbedDamage;

        // If there's no effective damage: hide the gauge
        if (totalDamageSent == 0f && hitRatio == 1f)
        {
            AgeTransform.Visible = false;

            return;
        }

        AgeTransform.Visible = true;
        // The section heights below are all fractions of this height, so it must be set before the
        // Refresh helpers run.
        MainContentTable.Height = AgeTransform.Height * totalDamageRatio;

        RefreshEffectiveDamage();
        RefreshAbsorbedDamage();

        RefreshMissedDamage();

        // Children are arranged only after every section height has been set, so the stacked
        // sections take their new sizes.
        MainContentTable.ArrangeChildren(false);
    }

    // This function refresh the damage gauge for screens where the flotillas are not all grouped in encounter groups (such as ground combat).
    public void Refresh(GroundBattleBattleReport groundBattleReport, Empire empire, int opponentIndex)
    {
        // opponentIndex must address an entry of the report's opponent arrays.
        Gui.Assert(opponentIndex < groundBattleReport.OpponentTotalTroopDamage.Length);

        effectiveDamageDatas.Clear();
        totalEffectiveDamage = 0f;
        float damageFromOpponent = 0f;

        // For each opponent empire (can exceed 2 in some cases)...
        for (int i = 0; i < groundBattleReport.OpponentTotalTroopDamage.Length; i++)
        {
            // ... for each troop type......
            for (int j = 0; j < groundBattleReport.OpponentTotalTroopDamage[i].Length; j++)
            {
                // OpponentTotalTroopBonusDamage must have the same shape as
                // OpponentTotalTroopDamage. The bonus counts toward the damage and is passed in
                // the slot where AddDamageData passes critical damage.
                float bonusDamage = groundBattleReport.OpponentTotalTroopBonusDamage[i][j];
                float damage = groundBattleReport.OpponentTotalTroopDamage[i][j] + bonusDamage;

                // ... and decide whether is was effective damage (this empire versus the opponent) or damage from opponent versus a neutral empire (to be ignored).
                if (i == opponentIndex)
                {
                    // The inner index is read as a GroundBattleTroopType value, so column order in
                    // the report has to follow that enum.
                    GroundBattleTroopType type = (GroundBattleTroopType)j;
                    string propertyName = DamageAppliedByPrefix + type;
                    DamageDataGuiElement guiDamageType = Gui.GetGuiElement(propertyName) as DamageDataGuiElement;
                    if (guiDamageType == null)
                    {
                        Gui.LogWarning("No damage data GuiElement for type ", propertyName);
                        // A skipped type counts toward neither total, so its damage drops out of
                        // the ratio entirely.
                        continue;
                    }

                    totalEffectiveDamage += damage;

                    effectiveDamageDatas.Add(new GuiDamageData(propertyName, damage, bonusDamage, empire.Color, empire.Index == Gui.PlayerEmpire.Index ? "Player" : "Enemy"));
                }
                else
                {
                    damageFromOpponent += damage;
                }
            }
        }

        // Bombardment damage works the same way
        for (int i = 0; i < groundBattleReport.OpponentBombardmentDamageDealt.Length; i++)
        {
            float damage = groundBattleReport.OpponentBombardmentDamageDealt[i];

            if (i == opponentIndex)
            {
                string propertyName = DamageAppliedByPrefix + "Bombardment";
                DamageDataGuiElement guiDamageType = Gui.GetGuiElement(propertyName) as DamageDataGuiElement;
                if (guiDamageType == null)
                {
                    Gui.LogWarning("No damage data GuiElement for type ", propertyName);
                    continue;
                }

                totalEffectiveDamage += damage;

                effectiveDamageDatas.Add(new GuiDamageData(propertyName, damage, 0f, empire.Color, empire.Index == Gui.PlayerEmpire.Index ? "Player" : "Enemy"));
            }
            else
            {
                damageFromOpponent += damage;
            }
        }

        // Uses the same ratio rule as the encounter version. Here the comparison is between damage
        // at opponentIndex and the summed damage of every other index.
        if (totalEffectiveDamage >= damageFromOpponent)
        {
            totalDamageRatio = 1f;
        }
        else
        {
            totalDamageRatio = Mathf.Clamp01(damageFromOpponent > 0 ? totalEffectiveDamage / damageFromOpponent : 1f);
        }

        // Only the main height and effective cells are updated on this path. The hit ratio,
        // absorbed section and missed section keep the values they held before.
        MainContentTable.Height = AgeTransform.Height * totalDamageRatio;

        EffectiveDamageCells.ReserveChildren(effectiveDamageDatas.Count, DamageGaugeCellPrefab, "EffectiveDamageCell");
        EffectiveDamageCells.RefreshChildrenIList(effectiveDamageDatas, RefreshEffectiveDamageGaugeCell);
        EffectiveDamageCells.ArrangeChildren(false);
    }

    // Helper function adding the gui data from the given property to the given list
    private void AddDamageData(List<GuiDamageData> dataList, StaticString property)
    {
        DamageDataGuiElement guiDamageType = Gui.GetGuiElement(property) as DamageDataGuiElement;
        if (guiDamageType == null)
        {
            Gui.LogWarning("No damage data GuiElement for type ", property);
            return;
        }

        // Value is the group-wide sum of the property. The critical amount is the same sum for the
        // property name with "Critical" appended. A type without a registered DamageDataGuiElement
        // is skipped with a warning, so a list can be shorter than the number of calls.
        dataList.Add(new GuiDamageData(property, GetFlotillasPropertyValue(MyEncounterGroup, property), GetFlotillasPropertyValue(MyEncounterGroup, property + "Critical"), MyEncounterGroup, OpponentEncounterGroup, TooltipSuffix));
    }

    // Helper function to count and fill the effective damages
    private void RefreshEffectiveDamage()
    {
        EffectiveDamageSeparator.TintColor = MyEncounterGroup.Leader.Empire.Color;

        // The effective and absorbed shares split the hit part of the main height. Example:
        // effective 60, absorbed 40, hitRatio 0.8 and main height 100 give an effective height of
        // 48 and an absorbed height of 32. The missed section then takes the remaining 20.
        float effectiveDamageRatio = Mathf.Clamp01(totalDamageSent > 0 ? totalEffectiveDamage / totalDamageSent : 1f);
        EffectiveDamageGroup.Height = MainContentTable.Height * hitRatio * effectiveDamageRatio;

        // Reserves one cell per entry from the prefab, then fills each one through the callback
        // before stacking them.
        EffectiveDamageCells.ReserveChildren(effectiveDamageDatas.Count, DamageGaugeCellPrefab, "EffectiveDamageCell");
        EffectiveDamageCells.RefreshChildrenIList(effectiveDamageDatas, RefreshEffectiveDamageGaugeCell);
        EffectiveDamageCells.ArrangeChildren(false);
    }

    // Helper function to count and fill the absorbed damages
    private void RefreshAbsorbedDamage()
    {
        // The fallback to 1 when nothing was sent only matters if the gauge is still visible
        // because of misses.
        float absorbedDamageRatio = Mathf.Clamp01(totalDamageSent > 0 ? totalAbsorbedDamage / totalDamageSent : 1f);
        AbsorbedDamageGroup.Height = MainContentTable.Height * hitRatio * absorbedDamageRatio;

        AbsorbedDamageCells.ReserveChildren(absorbedDamageDatas.Count, DamageGaugeCellPrefab, "AbsorbedDamageCell");
        AbsorbedDamageCells.RefreshChildrenIList(absorbedDamageDatas, RefreshAbsorbedDamageGaugeCell);
        AbsorbedDamageCells.ArrangeChildren(false);
    }

    private void RefreshMissedDamage()
    {
        // The missed section appears only when misses are both enabled and present. Its height is
        // the complement of hitRatio, and its tooltip value is the number of shots that did not
        // hit.
        if (ShowMissedDamage && hitRatio < 1f)
        {
            MissedDamageGroup.Visible = true;
            MissedDamageGroup.Height = MainContentTable.Height * (1f - hitRatio);
            GuiDamageData missedDamageData = new GuiDamageData("DamageMissed", totalShotSent - totalHitSent, 0f, MyEncounterGroup, OpponentEncounterGroup, TooltipSuffix);
            MissedDamageGroup.AgeTooltip.Class = missedDamageData.TooltipClass;
            MissedDamageGroup.AgeTooltip.Content = missedDamageData.Name;
            MissedDamageGroup.AgeTooltip.Target = missedDamageData;
        }
        else
        {
            MissedDamageGroup.Visible = false;
            // Tooltip data is released when hidden, so a hidden section does not keep the previous
            // GuiDamageData as its target.
            MissedDamageGroup.AgeTooltip.ReleaseData();
        }
    }

    private void RefreshEffectiveDamageGaugeCell(AgeTransform tableItem, GuiDamageData damageData, int index)
    {
        DamageGaugeCell damageGaugeCell = tableItem.GetComponent<DamageGaugeCell>();
        if (damageGaugeCell != null)
        {
            // Effective cells are sized as fractions of their group's height, weighted by
            // totalEffectiveDamage.
            damageGaugeCell.Refresh(damageData, EffectiveDamageCells, totalEffectiveDamage);
        }
    }

    private void RefreshAbsorbedDamageGaugeCell(AgeTransform tableItem, GuiDamageData damageData, int index)
    {
        DamageGaugeCell damageGaugeCell = tableItem.GetComponent<DamageGaugeCell>();
        if (damageGaugeCell != null)
        {
            // Absorbed cells use the absorbed total, so hull plating and shield always split their
            // group between them.
            damageGaugeCell.Refresh(damageData, AbsorbedDamageCells, totalAbsorbedDamage);
        }
    }
}

#pragma warning restore 1591
