/*
 * Reports the end of a quest with its name, category, subcategory, final state, quest id and
 * choice index. Only Turn is filled in here, from Game.Turn after the base fill, so the other
 * fields keep the values set on the object beforehand.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismQuestFinishedEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.18.03";
    public new static readonly StaticString Name = "Quest Finished";

    [JsonProperty("turn")] public int Turn;

    [JsonProperty("questName")] public string QuestName;

    [JsonProperty("category")] public string Category;

    [JsonProperty("subcategory")] public string Subcategory;

    [JsonProperty("state")] public string State;

    [JsonProperty("questid")] public ulong QuestId;

    [JsonProperty("choiceIndex")] public int ChoiceIndex;


    public PrismQuestFinishedEvent()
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
