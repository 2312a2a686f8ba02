/*
 * Reports that a trading company was created and carries only the turn. FillCoroutine copies the
 * turn from Game.Turn after the base fill, or leaves it at 0 when Game is null.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismTradingCompanyEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.10.02";
    public new static readonly StaticString Name = "Trading Company Created";

    [JsonProperty("turn")] public int Turn;


    public PrismTradingCompanyEvent()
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
