/*
 * Places remains on the home system of a minor empire once a major empire assimilates it, either
 * peacefully or by invasion. The spawn value is always 0, so the planet choice depends only on
 * outranking remains and element counts. The IsGreater override also lets these remains outrank
 * low-value ground-battle remains, so those get replaced.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;

#region MinorFactionRemainsDroplists

public class MinorFactionRemainsDefinition : RemainsDefinition
{
    public readonly static StaticString RemainsDefinitionReference = new StaticString("MinorFactionRemains");

    public MinorFactionRemainsDefinition()
    { }

    /// <summary>
    /// Ground-battle remains whose value is at or below this threshold are outranked by these
    /// remains, whatever this remains' own value is.
    /// </summary>
    [XmlAttribute]
    public int GroundBattleOverrideThreshold { get; private set; }

    /// <summary>
    /// True when the base same-definition comparison holds, or when the other remains are
    /// ground-battle remains with a value not above GroundBattleOverrideThreshold. Example: a
    /// threshold of 50 outranks ground-battle remains worth 40 but not 60.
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

    public void ServerCompute(MinorEmpire minorEmpire, MajorEmpire majorEmpire, bool isPeaceful)
    {
        DepartmentOfTheInterior doi = minorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(doi);
        StarSystemNode starSystemNode = doi.HomeSystemNode;
        Game.AssertNotNull(starSystemNode);

        // Find all planets in the system with less remains that the value computed and chooses the less crowded of them
        int minParam = 3;
        Planet eligiblePlanet = null;
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet iter = starSystemNode.Planets[i];
            // Value 0 is used for both the outrank test and the element count.
            if (this.PlanetHasGreaterRemains(iter, 0))
            {
                return;
            }
            int param = GetElementsCount(iter, 0);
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

        object[] minorFactionRemainsLocalizationParameters = new object[3];

        // Slot 0 picks the assimilation wording, and slots 1 and 2 carry the two faction names.
        if (isPeaceful)
        {
            minorFactionRemainsLocalizationParameters[0] = "%MinorFactionRemainsPeacefulAssimilation";
        }
        else
        {
            minorFactionRemainsLocalizationParameters[0] = "%MinorFactionRemainsInvasionAssimilation";
        }

        minorFactionRemainsLocalizationParameters[1] = minorEmpire.Faction.LocalizedName;
        minorFactionRemainsLocalizationParameters[2] = majorEmpire.Faction.LocalizedName;

        // Only the major empire is notified.
        int[] notificationEmpireIndices = { majorEmpire.Index };
        var spawnRemains = new OrderSpawnRemains(this.Name, eligiblePlanet.GUID, 0, minorFactionRemainsLocalizationParameters, notificationEmpireIndices);
        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);
        ((Empire)playerControllerRepositoryService.ActivePlayerController.Empire).PlayerControllers.Server.PostOrder(spawnRemains);
    }
}
#endregion
