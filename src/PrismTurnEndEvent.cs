/*
 * Summarizes the empire's economy at turn end. After the base fill it reads net per-turn incomes,
 * food, industry, manpower, population, trading-route income, and owned systems and arks from
 * simulation properties. It also reads the number of nodes identified this turn from the empire's
 * DepartmentOfTheInterior agency.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Newtonsoft.Json;

public class PrismTurnEndEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.05.04";
    public new static readonly StaticString Name = "Turn end";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("turnDuration")] public int TurnDuration;

    [JsonProperty("dustperturn")] public float DustPerTurn;

    [JsonProperty("influenceperturn")] public float InfluencePerTurn;

    [JsonProperty("scienceperturn")] public float SciencePerTurn;

    [JsonProperty("honorperturn")] public float HonorPerTurn;

    [JsonProperty("empirefood")] public float EmpireFood;

    [JsonProperty("empireindustry")] public float EmpireIndustry;

    [JsonProperty("empiremanpower")] public float EmpireManpower;

    [JsonProperty("empirepopulation")] public float EmpirePopulation;

    [JsonProperty("totaltradingincomedust")] public float TotalTradingIncomeDust;

    [JsonProperty("totaltradingincomescience")] public float TotalTradingIncomeScience;

    [JsonProperty("ownedsystems")] public float OwnedSystems;

    [JsonProperty("ownedarks")] public float OwnedArks;

    [JsonProperty("starsystemsdiscovered")] public float StarSystemsDiscovered;


    public PrismTurnEndEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    /// <summary>
    /// Set to true, as in the input and screen events, while DestroyAfterSending keeps the base
    /// value.
    /// </summary>
    public override bool SendAtTurnEnd => true;


    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            DustPerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
            InfluencePerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireEmpirePoint);
            SciencePerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireResearch);
            HonorPerTurn = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireHonor);

            // EmpireFood and EmpireManpower come from EmpireGrowth and EmpireManpowerStock rather
            // than from the Net* properties used above.
            EmpireFood = Empire.GetPropertyValue(SimulationProperties.Empire.EmpireGrowth);
            EmpireIndustry = Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireProduction);
            EmpireManpower = Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
            EmpirePopulation = Empire.GetPropertyValue(SimulationProperties.Empire.Population);

            // Dust and science trading income are read from separate properties and are not
            // summed.
            TotalTradingIncomeDust = Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteIncomeEmpireMoney);
            TotalTradingIncomeScience = Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteIncomeEmpireResearch);

            OwnedSystems = Empire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
            OwnedArks = Empire.GetPropertyValue(SimulationProperties.Empire.MothershipCount);

            // The agency is checked with Game.AssertNotNull before its
            // NodesIdentifiedThisTurnCount is read and cast to float.
            DepartmentOfTheInterior agency = Empire.GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(agency);
            StarSystemsDiscovered = (float)agency.NodesIdentifiedThisTurnCount;

            // Turn is assigned last, after all the property reads, and every field stays 0 if Game
            // is null.
            Turn = Game.Turn;
        }
    }
}
