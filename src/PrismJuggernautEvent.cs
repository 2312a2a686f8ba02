/*
 * Snapshots the empire's juggernaut fleet when filled. After the base fill it reads the current
 * turn, the juggernaut cap, counts of each ship class and of losses, and the count of each
 * juggernaut module type from the empire's simulation properties. Unlike most events in this
 * group, it overrides neither DestroyAfterSending nor SendAtTurnEnd. Every value comes from
 * Empire.GetPropertyValue, so the fields are floats even where they hold counts.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Newtonsoft.Json;
using UnityEngine;

public class PrismJuggernautEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.21.01";
    public new static readonly StaticString Name = "Juggernaut";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("maximumJuggernauts")] public float MaximumJuggernauts;

    [JsonProperty("juggernauts")] public float Juggernauts;

    [JsonProperty("obliterators")] public float Obliterators;

    [JsonProperty("battleships")] public float Battleships;

    [JsonProperty("citadels")] public float Citadels;

    [JsonProperty("lostJuggernauts")] public float LostJuggernauts;

    [JsonProperty("miningModules")] public float MiningModules;

    [JsonProperty("systemSupportModules")] public float SystemSupportModules;

    [JsonProperty("researchModules")] public float ResearchModules;

    [JsonProperty("specialNodeModules")] public float SpecialNodeModules;

    [JsonProperty("terraformationModules")] public float TerraformationModules;

    [JsonProperty("restorationModules")] public float RestorationModules;

    [JsonProperty("anomalyModules")] public float AnomalyModules;

    [JsonProperty("exoticModules")] public float ExoticModules;


    public PrismJuggernautEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            // All fields stay 0 when Game is null.
            Turn = Game.Turn;

            // Only the cap is floored, so a property value of 2.7 is reported as 2, while the
            // counts below are sent as read.
            MaximumJuggernauts = Mathf.Floor(Empire.GetPropertyValue(SimulationProperties.Empire.MaximumJuggernauts));
            // Juggernauts, Obliterators, Battleships and Citadels are separate counts, and
            // LostJuggernauts comes from its own property rather than from a difference of these.
            Juggernauts = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautCount);
            Obliterators = Empire.GetPropertyValue(SimulationProperties.Empire.ObliteratorCount);
            Battleships = Empire.GetPropertyValue(SimulationProperties.Empire.BattleshipCount);
            Citadels = Empire.GetPropertyValue(SimulationProperties.Empire.CitadelCount);
            LostJuggernauts = Empire.GetPropertyValue(SimulationProperties.Empire.LostJuggernautCount);

            // Module counts are stored one per type, with no total across types.
            MiningModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautMiningModulesCount);
            SystemSupportModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautSystemSupportModulesCount);
            ResearchModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautResearchModulesCount);
            SpecialNodeModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautSpecialNodeModulesCount);
            TerraformationModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautTerraformationModulesCount);
            RestorationModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautRestorationModulesCount);
            AnomalyModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautAnomalyModulesCount);
            ExoticModules = Empire.GetPropertyValue(SimulationProperties.Empire.JuggernautExoticModulesCount);
        }
    }
}
