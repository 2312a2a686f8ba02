/*
 * Reports a quest start with its name, category, subcategory, id and a technology count.
 * FillCoroutine fills only Turn, so the other fields keep the values assigned before it runs.
 */
using System.Collections;
using Cyrotor;
using Newtonsoft.Json;

public class PrismQuestStartedEvent : PrismGameEvent
{
    public new static readonly StaticString Id = "5.17.03";
    public new static readonly StaticString Name = "Quest Started";

    [JsonProperty("turn")] public int Turn;

    /// <summary>
    /// TechnologyCount is not computed in this class and is serialized as whatever integer it
    /// holds.
    /// </summary>
    [JsonProperty("technologyCount")] public int TechnologyCount;

    [JsonProperty("questName")] public string QuestName;

    [JsonProperty("category")] public string Category;

    [JsonProperty("subcategory")] public string Subcategory;

    [JsonProperty("questid")] public ulong QuestId;


    public PrismQuestStartedEvent()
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
