/*
 * Reports that a named screen was opened, along with the turn. Only Turn is filled here, and it
 * stays 0 when Game is null.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismScreenOpenedEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.14.01";
    public new static readonly StaticString Name = "Screen opened";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("screenName")] public string ScreenName;


    public PrismScreenOpenedEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    public override bool DestroyAfterSending => true;

    /// <summary>
    /// Also flagged to send at turn end, a setting PrismInputActionEvent shares.
    /// </summary>
    public override bool SendAtTurnEnd => true;


    public override IEnumerator FillCoroutine()
    {
        yield return base.FillCoroutine();

        if (Game != null)
        {
            Turn = Game.Turn;
        }
    }
}
