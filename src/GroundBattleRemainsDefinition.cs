/*
 * Turns a finished ground battle into a spawn order for remains on a planet of the defender's star
 * system. ServerCompute sums the manpower lost by both sides and picks the least crowded eligible
 * planet; any planet with outranking remains aborts the spawn. It then builds five localization
 * parameters and posts OrderSpawnRemains through the attacker empire's server controller,
 * notifying the attacker and the defender.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

#region GroundBattleRemainsDroplists

public class GroundBattleRemainsDefinition : RemainsDefinition
{
    public readonly static StaticString RemainsDefinitionReference = new StaticString("GroundBattleRemains");

    public GroundBattleRemainsDefinition()
    { }

    [XmlElement("ManpowerThreshold")]
    public int[] ManpowerThresholds { get; private set; }

    public void ServerCompute(GroundBattle groundBattle)
    {
        Game.AssertNotNull(groundBattle);
        Game.AssertNotNull(groundBattle.SpawnReport);

        // Compute Remains display data: ManpowerLost is the sum of initial Manpower - Final Manpower, for Attacker and Defender
        int manpowerLost = 0;
        // Each side's loss is clamped at zero, so a side that ends with more manpower does not
        // lower the total. Example: attacker 100 to 40 adds 60, defender 80 to 90 adds 0, total
        // 60.
        manpowerLost += (int)Math.Max(groundBattle.BattleReport.AttackerInitManPower - groundBattle.BattleReport.AttackerFinalManPower, 0);
        manpowerLost += (int)Math.Max(groundBattle.BattleReport.DefenderInitManPower - groundBattle.BattleReport.DefenderFinalManPower, 0);

        // Find all planets in the system with less remains that the value computed and chooses the less crowded of them
        StarSystemNode starSystemNode = groundBattle.DefenderNode;
        Game.AssertNotNull(starSystemNode);
        Game.AssertNotNull(starSystemNode.Planets);
        // Only planets with fewer than three elements qualify, and the first planet with the
        // lowest count wins.
        int minParam = 3;
        Planet eligiblePlanet = null;
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet iter = starSystemNode.Planets[i];
            // Aborts the whole spawn when any planet already has remains that outrank
            // manpowerLost.
            if (this.PlanetHasGreaterRemains(iter, manpowerLost))
            {
                return;
            }
            int param = GetElementsCount(iter, manpowerLost);
            if (param < minParam)
            {
                eligiblePlanet = iter;
                minParam = param;
            }
        }

        // Abort if no planet is eligible
        if (eligiblePlanet == null)
        {
            return;
        }

        object[] groundBattleRemainsLocalizationParameters = new object[5];

        // Quantity : ManPowerLost
        Game.AssertNotNull(this.ManpowerThresholds);
        Game.Assert(this.ManpowerThresholds.Length > 0, "Not enough Thresholds in {0} '{1}'", this.GetType(), this.Name);
        for (int i = 0; i < this.ManpowerThresholds.Length; i++)
        {
            // The first threshold not above manpowerLost picks the key index; with no match, the
            // last index is used.
            if (this.ManpowerThresholds[i] <= manpowerLost)
            {
                groundBattleRemainsLocalizationParameters[0] = string.Format("%GroundBattleRemainsManpowerThreshold{0}", i);
                break;
            }
        }
        if (groundBattleRemainsLocalizationParameters[0] == null)
        {
            groundBattleRemainsLocalizationParameters[0] = string.Format("%GroundBattleRemainsManpowerThreshold{0}", this.ManpowerThresholds.Length - 1);
        }

        // In this parameter order the defender comes before the attacker.
        groundBattleRemainsLocalizationParameters[1] = groundBattle.DefenderEmpireGUID;
        groundBattleRemainsLocalizationParameters[2] = groundBattle.AttackerEmpireGUID;
        groundBattleRemainsLocalizationParameters[3] = manpowerLost;
        // The standby state is checked first. Otherwise only a DecisiveVictory for the attacker
        // reads as an attacker victory, and every other result reads as a defender victory.
        if(groundBattle.State == GroundBattleState.Standy)
            groundBattleRemainsLocalizationParameters[4] = "%GroundBattleRemainsStandby";
        else if(groundBattle.GetAttackerResult() == GroundBattleResult.DecisiveVictory)
            groundBattleRemainsLocalizationParameters[4] = "%GroundBattleRemainsAttackerVictory";
            else
            groundBattleRemainsLocalizationParameters[4] = "%GroundBattleRemainsDefenderVictory";

        int[] notificationEmpireIndices = { groundBattle.AttackerEmpire.Index, groundBattle.DefenderEmpire.Index };
        var spawnRemains = new OrderSpawnRemains(this.Name, eligiblePlanet.GUID, manpowerLost, groundBattleRemainsLocalizationParameters, notificationEmpireIndices);
        Game.AssertNotNull(groundBattle.AttackerEmpire);
        // The order goes through the attacker's own server controller rather than the active
        // player's.
        groundBattle.AttackerEmpire.PlayerControllers.Server.PostOrder(spawnRemains);
    }

    /// <summary>
    /// A missing threshold list is only logged here; ServerCompute asserts on it.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.ManpowerThresholds == null)
            Data.LogError("{0} {1} has no ManpowerThreshold", this.GetType(), this.Name);
    }
}
#endregion
