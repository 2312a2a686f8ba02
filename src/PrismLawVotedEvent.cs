/*
 * Reports a law vote with the turn it was filled on. LawName is not set here, so it keeps whatever
 * was assigned before FillCoroutine runs, and Turn stays 0 without a Game.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismLawVotedEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.13.01";
    public new static readonly StaticString Name = "Law voted";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("lawName")] public string LawName;


    public PrismLawVotedEvent()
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
            Turn = Game.Turn;
        }
    }
}
