/*
 * Reports a random event by name together with the turn. FillCoroutine fills only Turn, after the
 * base fill, and it stays 0 when Game is null.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismRandomEventEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.08.01";
    public new static readonly StaticString Name = "Random Event";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("randomeventname")] public string RandomEventName;


    public PrismRandomEventEvent()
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
