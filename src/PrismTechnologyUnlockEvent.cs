/*
 * Reports a technology unlock with its stage and a stage flag. FillCoroutine sets only Turn and
 * leaves the other fields as assigned beforehand.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismTechnologyUnlockEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.06.03";
    public new static readonly StaticString Name = "Technology Unlock";

    [JsonProperty("technology")] public string Technology;

    [JsonProperty("stage")] public string Stage;

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("isstage")] public string IsStage;


    public PrismTechnologyUnlockEvent()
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
            // Unlike the other events, the turn is one past Game.Turn, so a fill during turn 9
            // reports turn 10.
            Turn = Game.Turn + 1;
        }
    }
}
