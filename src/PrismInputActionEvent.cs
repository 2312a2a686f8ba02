/*
 * Logs a named input action with the current turn. FillCoroutine sets only Turn and leaves
 * ActionName as assigned beforehand.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismInputActionEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.15.01";
    public new static readonly StaticString Name = "Input Action";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("actionName")] public string ActionName;


    public PrismInputActionEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    public override bool DestroyAfterSending => true;

    /// <summary>
    /// Both flags are true here, as in PrismScreenOpenedEvent, whereas PrismTurnEndEvent sets only
    /// SendAtTurnEnd.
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
