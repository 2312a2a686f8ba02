/*
 * Places remains on a planet of the defender's system after a ground battle against a pirate
 * empire. ServerCompute sums the manpower lost and uses it to pick the planet with the same
 * outrank and element-count rules as the other remains definitions. It then builds four
 * localization parameters from the pirate power and manpower thresholds and posts
 * OrderSpawnRemains. The IsGreater override lets these remains outrank low-value ground-battle
 * remains.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;

#region PirateLairRemainsDroplists

public class PirateLairRemainsDefinition : RemainsDefinition
{
    public readonly static StaticString RemainsDefinitionReference = new StaticString("PirateLairRemains");

    public PirateLairRemainsDefinition()
    { }

    [XmlAttribute]
    public int GroundBattleOverrideThreshold { get; private set; }

    [XmlElement("ManpowerThreshold")]
    public int[] ManpowerThresholds { get; private set; }

    [XmlElement("PiratePowerThreshold")]
    public int[] PiratePowerThresholds { get; private set; }


    public void ServerCompute(GroundBattle groundBattle)
    {
        // Compute Remains display data: ManpowerLost is the sum of initial Manpower - Final Manpower, for Attacker and Defender
        int manpowerLost = 0;
        // Initial manpower is read from SpawnReport and final manpower from BattleReport. Each
        // side's difference is clamped at zero before summing.
        manpowerLost += (int)Math.Max(groundBattle.SpawnReport.AttackerInitManPower - groundBattle.BattleReport.AttackerFinalManPower, 0);
        manpowerLost += (int)Math.Max(groundBattle.SpawnReport.DefenderInitManPower - groundBattle.BattleReport.DefenderFinalManPower, 0);

        // Find all planets in the system with less remains that the value computed and chooses the less crowded of them
        StarSystemNode starSystemNode = groundBattle.DefenderNode;
        Game.AssertNotNull(starSystemNode);
        // A planet needs fewer than three elements to qualify, and ties keep the first planet.
        int minParam = 3;
        Planet eligiblePlanet = null;
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet iter = starSystemNode.Planets[i];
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

        object[] piratelairRemainsLocalizationParameters = new object[4];

        piratelairRemainsLocalizationParameters[0] = groundBattle.AttackerEmpireGUID;

        // Quantity : PiratePower
        PirateEmpire piratePlayer = groundBattle.DefenderEmpire as PirateEmpire;
        Game.AssertNotNull(piratePlayer);
        Game.AssertNotNull(this.PiratePowerThresholds);
        Game.Assert(this.PiratePowerThresholds.Length > 0, "Not enough Thresholds in {0} '{1}'", this.GetType(), this.Name);
        int piratePower = piratePlayer.PowerLevel;
        for (int i = 0; i < this.PiratePowerThresholds.Length; i++)
        {
            // Example: thresholds {10, 5, 1} with power 7 give index 1; power 0 matches nothing
            // and uses the last index.
            if (this.PiratePowerThresholds[i] <= piratePower)
            {
                piratelairRemainsLocalizationParameters[1] = string.Format("%PirateLairRemainsPiratePowerThreshold{0}", i);
                break;
            }
        }
        if (piratelairRemainsLocalizationParameters[1] == null)
        {
            piratelairRemainsLocalizationParameters[1] = string.Format("%PirateLairRemainsPiratePowerThreshold{0}", this.PiratePowerThresholds.Length - 1);
        }

        // Quantity : ManPowerLost
        Game.AssertNotNull(this.ManpowerThresholds);
        Game.Assert(this.ManpowerThresholds.Length > 0, "Not enough Thresholds in {0} '{1}'", this.GetType(), this.Name);
        for (int i = 0; i < this.ManpowerThresholds.Length; i++)
        {
            if (this.ManpowerThresholds[i] <= manpowerLost)
            {
                piratelairRemainsLocalizationParameters[2] = string.Format("%PirateLairRemainsManpowerThreshold{0}", i);
                break;
            }
        }
        if (piratelairRemainsLocalizationParameters[2] == null)
        {
            piratelairRemainsLocalizationParameters[2] = string.Format("%PirateLairRemainsManpowerThreshold{0}", this.ManpowerThresholds.Length - 1);
        }

        piratelairRemainsLocalizationParameters[3] = manpowerLost;

        // Only the attacking empire is notified.
        int[] notificationEmpireIndices = { groundBattle.AttackerEmpire.Index };
        // The remains store piratePower as their value, and later IsGreater comparisons read that
        // value, while planet selection above used manpowerLost.
        var spawnRemains = new OrderSpawnRemains(this.Name, eligiblePlanet.GUID, piratePower, piratelairRemainsLocalizationParameters, notificationEmpireIndices);
        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);
        ((Empire)playerControllerRepositoryService.ActivePlayerController.Empire).PlayerControllers.Server.PostOrder(spawnRemains);
    }


    /// <summary>
    /// Outranks same-definition remains of lower value, and ground-battle remains at or below
    /// GroundBattleOverrideThreshold.
    /// </summary>
    public override bool IsGreater(int myValue, RemainsDefinition otherDefinition, int otherValue)
    {
        if (base.IsGreater(myValue, otherDefinition, otherValue))
        {
            return true;
        }
        if (otherDefinition is GroundBattleRemainsDefinition && otherValue <= this.GroundBattleOverrideThreshold)
        {
            return true;
        }

        return false;
    }
}
#endregion
