/*
 * Turns a finished space encounter into a spawn order for remains on a planet of the star system
 * where the encounter took place. ServerCompute first totals the command points of destroyed ships
 * and the manpower lost. It then scans the system's planets: any planet holding remains that
 * outrank the new value cancels the spawn, and otherwise the planet with the fewest elements
 * (under three) is chosen. It then builds seven localization parameters from the threshold arrays
 * and the battle outcome, and posts an OrderSpawnRemains that notifies the attacker and the
 * defender. The overridden removal clears outranked remains across every planet of the system.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

#region EncounterRemainsDroplists

public class EncounterRemainsDefinition : RemainsDefinition
{
    public readonly static StaticString RemainsDefinitionReference = new StaticString("EncounterRemains");

    public EncounterRemainsDefinition()
    { }

    /// <summary>
    /// Read from repeated CommandPointsThreshold elements and scanned in order. The first entry at
    /// or below the destroyed ships' command points picks the rank key index, so listing entries
    /// from highest to lowest makes that index the highest tier reached.
    /// </summary>
    [XmlElement("CommandPointsThreshold")]
    public int[] CommandPointsThresholds { get; private set; }

    [XmlElement("ManpowerThreshold")]
    public int[] ManpowerThresholds { get; private set; }

    /// <summary>
    /// Always true for this definition, unlike the base default of false.
    /// </summary>
    [XmlIgnore]
    public override bool VisibleInSystemOverview { get { return true; } }

    /// <summary>
    /// Uses the given planet only for its star system. Base removal runs on every planet of that
    /// system, the given one included, so lesser remains are cleared system-wide.
    /// </summary>
    public override void RemovePlanetLesserRemains(Planet planet, int myValue)
    {
        for (int i = 0; i < planet.StarSystemNode.Planets.Count; i++)
        {
            Planet otherPlanet = planet.StarSystemNode.Planets[i];
            base.RemovePlanetLesserRemains(otherPlanet, myValue);
        }
    }

    public void ServerCompute(Encounter encounter)
    {
        StarSystemNode starSystemNode = encounter.Orbit as StarSystemNode;
        // Encounters that do not orbit a regular star system node, special nodes included, produce
        // no remains.
        if (starSystemNode == null || starSystemNode is SpecialNode)
        {
            return;
        }

        // Compute end-game data
        int commandPoints = 0;
        int killedShips = 0;
        // Starts as the manpower stock of every ship setup, and the surviving ships' stock is
        // subtracted below, which leaves the manpower lost. Example: setups of 100 and 200 with
        // one survivor holding 80 give 300 - 80 = 220.
        float manpowerTotalHull = 0;
        for (int i = 0; i < encounter.Groups.Length; i++)
        {
            EncounterGroup encounterGroup = encounter.Groups[i];
            for (int j = 0; j < encounterGroup.Setup.FlotillaSetups.Count; j++)
            {
                for (int k = 0; k < encounterGroup.Setup.FlotillaSetups[j].ShipSetups.Count; k++)
                {
                    EncounterShipSetup encounterShipSetup = encounterGroup.Setup.FlotillaSetups[j].ShipSetups[k];
                    manpowerTotalHull += encounterShipSetup.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
                }
            }
            foreach (EncounterShip encounterShip in encounterGroup.GetEncounterShips())
            {
                // Only destroyed ships add command points and count as kills; every other status
                // is treated as a survivor.
                if (encounterShip.Status == EncounterEntityStatus.Destroyed)
                {
                    commandPoints += encounterShip.Ship.CommandPoints;
                    killedShips++;
                }
                else
                {
                    // Remove the remaining ship manpower
                    manpowerTotalHull -= encounterShip.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
                }
            }
        }

        // Find all planets in the system with less remains that the value computed and chooses the less crowded of them
        int minParam = 3;
        // With minParam starting at 3, only planets with fewer than three elements qualify; the
        // strict comparison keeps the earlier planet on ties.
        Planet eligiblePlanet = null;
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet iter = starSystemNode.Planets[i];
            // A single planet whose existing remains outrank this value cancels the whole spawn,
            // even if other planets would be eligible.
            if (this.PlanetHasGreaterRemains(iter, commandPoints))
            {
                return;
            }
            int param = GetElementsCount(iter, commandPoints);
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

        Game.AssertNotNull(this.CommandPointsThresholds);
        Game.Assert(this.CommandPointsThresholds.Length > 0, "Not enough Thresholds in {0} '{1}'", this.GetType(), this.Name);

        // Compute Encounter Remains Description
        object[] encounterRemainsLocalizationParameters = new object[7];

        // rank
        for (int i = 0; i < this.CommandPointsThresholds.Length; i++)
        {
            // The first threshold at or below the command points wins. Example: thresholds {50,
            // 20, 5} with 30 points give index 1; 2 points match nothing and fall back to the last
            // index, 2.
            if (this.CommandPointsThresholds[i] <= commandPoints)
            {
                encounterRemainsLocalizationParameters[0] = string.Format("%EncounterRemainsCommandPointsThreshold{0}", i);
                break;
            }
        }
        if (encounterRemainsLocalizationParameters[0] == null)
        {
            encounterRemainsLocalizationParameters[0] = string.Format("%EncounterRemainsCommandPointsThreshold{0}", this.CommandPointsThresholds.Length - 1);
        }

        // victory/defeat
        string result = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).GetDescriptorNameFromType((StaticString)"EndBattleStatus").ToString();
        // Only the attacker's EndBattleStatus descriptor name decides the result. Victory is
        // tested before Defeat, carnage needs an exact name match, and anything else reads as a
        // draw.
        if (result.Contains("Victory"))
        {
            encounterRemainsLocalizationParameters[1] = "%EncounterRemainsResultVictory";
        }
        else if (result.Contains("Defeat"))
        {
            encounterRemainsLocalizationParameters[1] = "%EncounterRemainsResultDefeat";
        }
        else if ((StaticString)result == OrderApplySimplifiedEncounter.EndBattleStatusCarnageDescriptorName)
        {
            encounterRemainsLocalizationParameters[1] = "%EncounterRemainsResultCarnage";
        }
        else
        {
            encounterRemainsLocalizationParameters[1] = "%EncounterRemainsResultDraw";
        }

        // Slots 2 and 3 hold empire GUIDs, which Remains.GetDescription later resolves to leader
        // names.
        encounterRemainsLocalizationParameters[2] = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).Leader.Empire.GUID;
        encounterRemainsLocalizationParameters[3] = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).Leader.Empire.GUID;
        encounterRemainsLocalizationParameters[4] = killedShips;

        Game.AssertNotNull(this.ManpowerThresholds);
        Game.Assert(this.ManpowerThresholds.Length > 0, "Not enough Thresholds in {0} '{1}'", this.GetType(), this.Name);
        for (int i = 0; i < this.ManpowerThresholds.Length; i++)
        {
            if (this.ManpowerThresholds[i] <= manpowerTotalHull)
            {
                encounterRemainsLocalizationParameters[5] = string.Format("%EncounterRemainsManpowerThreshold{0}", i);
                break;
            }
        }
        if (encounterRemainsLocalizationParameters[5] == null)
        {
            encounterRemainsLocalizationParameters[5] = string.Format("%EncounterRemainsManpowerThreshold{0}", this.ManpowerThresholds.Length - 1);
        }

        // The manpower lost is truncated toward zero when stored as the displayed number.
        encounterRemainsLocalizationParameters[6] = (int)manpowerTotalHull;

        // The attacker's and the defender's leader empires are both notified.
        int[] notificationEmpireIndices = { encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker).Leader.Empire.Index, encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).Leader.Empire.Index };
        var spawnRemains = new OrderSpawnRemains(this.Name, eligiblePlanet.GUID, commandPoints, encounterRemainsLocalizationParameters, notificationEmpireIndices);
        var service = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(service);
        ((Empire)service.ActivePlayerController.Empire).PlayerControllers.Server.PostOrder(spawnRemains);
    }

    /// <summary>
    /// Missing thresholds are only logged here; ServerCompute asserts on them later.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.CommandPointsThresholds == null)
            Data.LogError("{0} {1} has no CommandPointsThreshold", this.GetType(), this.Name);

        if (this.ManpowerThresholds == null)
            Data.LogError("{0} {1} has no ManpowerThreshold", this.GetType(), this.Name);
    }
}
#endregion
