/*
 * Reports a probe use and the turn it happened on. FillCoroutine sets only Turn after the base
 * fill, so Usage keeps whatever value it had, and Turn stays 0 when Game is null.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismProbeEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.09.02";
    public new static readonly StaticString Name = "Probe Used";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("usage")] public string Usage;


    public PrismProbeEvent()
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
