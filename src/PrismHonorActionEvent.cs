/*
 * Records the turn on which an honor action starts. FillCoroutine sets only Turn, so
 * ActionDefinitionName and the usage counts keep whatever values they hold when it runs.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismHonorActionEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.23.01";
    public new static readonly StaticString Name = "Honor action started";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("actionDefinitionName")] public string ActionDefinitionName;

    [JsonProperty("totalUsageCount")] public int TotalUsageCount;

    [JsonProperty("turnsSinceLastUsage")] public int TurnsSinceLastUsage;

    [JsonProperty("availableTurnsSinceLastUsage")] public int AvailableTurnsSinceLastUsage;


    public PrismHonorActionEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    public override bool DestroyAfterSending => true;


    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            // Turn stays 0 when Game is null, since nothing else assigns it here.
            Turn = Game.Turn;
        }
    }
}
