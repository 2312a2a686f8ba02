/*
 * Turns diplomatic force-truce events into player notifications: one class for a proposal and one
 * for an answer. Bind copies the event's tributes, war-exhaust figures, per-entity compensations
 * and the empire involved into the notification. The empire lists, totals and per-turn amounts
 * shown in text are then derived from the DiplomaticTributes array. On save and load, the involved
 * empire is written only as an index and is looked up again in the game's Empires array on first
 * read. Unbind clears the tribute array and the cached empire lists, so the derived members can
 * only be read while a tribute array is set.
 */
using System.Collections.Generic;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Notification shown when an empire answers a force-truce request; its text and image depend on
/// whether the answer was Accepted or Refused.
/// </summary>
public class NotificationForceTruceAnswered : GuiNotification
{
    /// <summary>
    /// Lazily built from DiplomaticTributes on first read and set back to null in Unbind, so the
    /// next bind rebuilds it from the new tributes.
    /// </summary>
    private List<Empire> privateEmpiresWhichProvides;

    private List<Empire> privateEmpiresWhichReceives;

    private Empire privateEmpireWhichAnswered;

    /// <summary>
    /// Persisted in place of the Empire object; the EmpireWhichAnswered getter resolves it back
    /// into an empire after loading.
    /// </summary>
    private int privateEmpireWhichAnsweredIndex;

    /// <summary>
    /// The compensation lists are created here because Bind fills them in place through
    /// FromKeyValuePairList and never replaces them.
    /// </summary>
    public NotificationForceTruceAnswered()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<ForceTruceAnsweredNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
        this.WinnerCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        this.LooserCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
    }

    public DiplomaticTribute[] DiplomaticTributes { get; private set; }
    public List<Pair<GameEntityGUID, float>> WinnerCompensationsPerEntity { get; private set; }
    public List<Pair<GameEntityGUID, float>> LooserCompensationsPerEntity { get; private set; }

    public float WarExhaust { get; private set; }
    public float TotalWarExhaustCompensation { get; private set; }

    /// <summary>
    /// Collects each tribute's providing empire through AddOnce; reading it while
    /// DiplomaticTributes is null (before Bind or load, or after Unbind) throws on the Length
    /// access.
    /// </summary>
    public List<Empire> EmpiresWhichProvides
    {
        get
        {
            if (this.privateEmpiresWhichProvides == null)
            {
                this.privateEmpiresWhichProvides = new List<Empire>();
                for (int index = 0; index < this.DiplomaticTributes.Length; index++)
                {
                    this.privateEmpiresWhichProvides.AddOnce(this.DiplomaticTributes[index].EmpireWhichProvides);
                }
            }
            return this.privateEmpiresWhichProvides;
        }
    }

    public ForceTruce.State State { get; private set; }

    /// <summary>
    /// Same lazy build as EmpiresWhichProvides, from each tribute's receiving empire, and with the
    /// same requirement that DiplomaticTributes is set.
    /// </summary>
    public List<Empire> EmpiresWhichReceives
    {
        get
        {
            if (this.privateEmpiresWhichReceives == null)
            {
                this.privateEmpiresWhichReceives = new List<Empire>();
                for (int index = 0; index < this.DiplomaticTributes.Length; index++)
                {
                    this.privateEmpiresWhichReceives.AddOnce(this.DiplomaticTributes[index].EmpireWhichReceives);
                }
            }
            return this.privateEmpiresWhichReceives;
        }
    }

    /// <summary>
    /// Sums every tribute's total and rounds once at the end, e.g. 12.4 + 7.3 = 19.7, which returns
    /// 20; an empty array gives 0.
    /// </summary>
    public float ResourceAmountTotal
    {
        get
        {
            float d = 0f;
            for (int index = 0; index < this.DiplomaticTributes.Length; index++)
            {
                d += this.DiplomaticTributes[index].ResourceAmountTotal;
            }
            return Mathf.Round(d);
        }
    }

    /// <summary>
    /// Returns the longest tribute duration rather than a sum, because the running maximum starts
    /// at 0: durations 10 and 15 give 15, and an empty array or only non-positive durations give 0.
    /// </summary>
    public float TotalDuration
    {
        get
        {
            float d = 0f;
            for (int index = 0; index < this.DiplomaticTributes.Length; index++)
            {
                if (this.DiplomaticTributes[index].TotalDuration > d)
                {
                    d = this.DiplomaticTributes[index].TotalDuration;
                }
            }
            return Mathf.Round(d);
        }
    }

    /// <summary>
    /// The local player counts as the winner when it receives at least one tribute.
    /// </summary>
    public bool IsWinner
    {
        get
        {
            return this.EmpiresWhichReceives.Contains(Gui.PlayerEmpire);
        }
    }

    /// <summary>
    /// On first read after loading, only the index is known, so the getter resolves the empire from
    /// the game's Empires array and caches it.
    /// </summary>
    public Empire EmpireWhichAnswered
    {
        get
        {
            if (this.privateEmpireWhichAnswered == null)
            {
                IGameService service = Services.GetService<IGameService>();
                // These early returns cache nothing, so the next read tries the lookup again once
                // the game service and its empires exist.
                if (service == null || service.Game == null)
                {
                    return null;
                }
                Game game = service.Game as Game;
                if (game.Empires == null)
                {
                    return null;
                }
                this.privateEmpireWhichAnswered = game.Empires[this.privateEmpireWhichAnsweredIndex];
                this.privateEmpireWhichAnsweredIndex = this.privateEmpireWhichAnswered.Index;
            }
            return this.privateEmpireWhichAnswered;
        }
        // The value must be non-null, since its Index is read straight away to keep the stored
        // index in step for serialization.
        set
        {
            this.privateEmpireWhichAnswered = value;
            this.privateEmpireWhichAnsweredIndex = value.Index;
        }
    }

    /// <summary>
    /// The base bind must succeed first; then the event must be the answered-truce type, otherwise
    /// an error is logged and binding fails.
    /// </summary>
    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventForceTruceAnswered eventForceTruceAnswered = gameEvent as EventForceTruceAnswered;
        if (eventForceTruceAnswered == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // Binding fails when the answering empire has the same index as the event's own empire.
        if (eventForceTruceAnswered.EmpireWhichAnswered.Index == eventForceTruceAnswered.Empire.Index)
        {
            return false;
        }
        this.State = eventForceTruceAnswered.State;
        this.DiplomaticTributes = eventForceTruceAnswered.DiplomaticTributes;
        this.WarExhaust = eventForceTruceAnswered.WarExhaust;
        // Rounded once here, so every later read of the compensation total already holds a whole
        // number.
        this.TotalWarExhaustCompensation = Mathf.Round(eventForceTruceAnswered.TotalWarExhaustCompensation);
        this.EmpireWhichAnswered = eventForceTruceAnswered.EmpireWhichAnswered;
        // Copies the event's pairs into the lists created by the constructor.
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceAnswered.WinnerCompensationsPerEntity, this.WinnerCompensationsPerEntity);
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceAnswered.LooserCompensationsPerEntity, this.LooserCompensationsPerEntity);
        return true;
    }

    /// <summary>
    /// Clearing the caches together with the tributes keeps the empire lists from outliving the
    /// array they were built from.
    /// </summary>
    public override void Unbind()
    {
        base.Unbind();
        this.privateEmpiresWhichProvides = null;
        this.privateEmpiresWhichReceives = null;
        this.DiplomaticTributes = null;
    }

    /// <summary>
    /// Accepted and Refused have their own text; any other state logs an error and yields an empty
    /// description.
    /// </summary>
    public override string GetDescription()
    {
        if (this.State == ForceTruce.State.Accepted)
        {
            // The localization key is the base description with the state name and Winner or Loser
            // appended. The arguments are the player's own per-turn amount (not grouped, counting
            // received tributes only when the player is a winner) and the longest tribute
            // duration.
            return Gui.Localize(base.GetDescription() + this.State + (this.IsWinner ? "Winner" : "Loser"), new object[]
            {
                this.GetResourceAmountPerTurn(Gui.PlayerEmpire, false, this.IsWinner),
                this.TotalDuration
            });
        }
        if (this.State == ForceTruce.State.Refused)
        {
            // A refusal shows the refusal cost of the empire that answered, not of the player.
            return Gui.Localize("%NotificationForceTruceAnsweredDescriptionRefused", new object[]
            {
                DepartmentOfTheTreasury.GetForceTruceRefusalCost(this.EmpireWhichAnswered)
            });
        }
        Gui.LogError("State '{0}' not handled.", new object[]
        {
            this.State
        });
        return string.Empty;
    }

    /// <summary>
    /// Without a resolvable answering empire, the base title is used unchanged. Otherwise the state
    /// name is appended to the base title key, and the leader name is passed as its argument.
    /// </summary>
    public override string GetTitle()
    {
        if (this.EmpireWhichAnswered == null)
        {
            return base.GetTitle();
        }
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichAnswered);
        string leaderName = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        return Gui.Localize(base.GetTitle() + this.State, new object[]
        {
            leaderName
        });
    }

    public override Texture2D GetImage()
    {
        // An accepted truce uses the large image, and any other state the mood-sized one.
        return Gui.GetTexture(base.guiElement, (this.State == ForceTruce.State.Accepted) ? Gui.ImageSize.Large : Gui.ImageSize.Mood, null);
    }

    public string GetHeaderDescription()
    {
        // One header key per state, formed by appending the state name.
        return Gui.Localize("%NotificationForceTruceAnsweredDescriptionHeader" + this.State, new object[0]);
    }

    /// <summary>
    /// Returns an empty string rather than failing when the answering empire cannot be resolved
    /// yet.
    /// </summary>
    public string GetAnswerDescription()
    {
        if (this.EmpireWhichAnswered == null)
        {
            return string.Empty;
        }
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichAnswered);
        string leaderName = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        return Gui.Localize("%NotificationForceTruceAnsweredDescriptionAnswer" + this.State, new object[]
        {
            leaderName
        });
    }

    /// <summary>
    /// Sums ResourceAmountPerTurn over the matching tributes and rounds the result. For example,
    /// with tributes A to B at 3.4 and A to C at 2.3, empire A gives 5.7, which rounds to 6. Empire
    /// B gives 3 when receive is true and 0 when it is false.
    /// </summary>
    public float GetResourceAmountPerTurn(Empire empire, bool group, bool receive)
    {
        float totalAmountPerTurn = 0f;
        for (int i = 0; i < this.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute diplomaticTribute = this.DiplomaticTributes[i];
            // Without grouping, a tribute counts when the empire provides it, or receives it while
            // receive is true. With grouping, the test looks only at membership in the empire
            // lists, not at the current tribute, so the total is either every tribute's amount or
            // zero.
            if (!group)
            {
                if (((diplomaticTribute.EmpireWhichReceives == empire && receive) || diplomaticTribute.EmpireWhichProvides == empire))
                {
                    totalAmountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
                }
            }
            else if ((this.EmpiresWhichReceives.Contains(empire) && receive) || this.EmpiresWhichProvides.Contains(empire))
            {
                totalAmountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
            }
        }
        return Mathf.Round(totalAmountPerTurn);
    }

    /// <summary>
    /// SerializeAttribute returns the value to keep, which lets one method both write and read; the
    /// assignments matter when loading.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
        this.State = serializer.SerializeAttribute<ForceTruce.State>("State", this.State);
        // Only the index is stored; EmpireWhichAnswered is rebuilt from it on first read after
        // loading.
        this.privateEmpireWhichAnsweredIndex = serializer.SerializeAttribute<int>("EmpireWhichAnsweredIndex", this.privateEmpireWhichAnsweredIndex);
    }

    /// <summary>
    /// Loading replaces the tribute array and compensation lists with the deserialized ones.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes);
        this.WinnerCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("WinnerCompensationsPerEntity", this.WinnerCompensationsPerEntity);
        this.LooserCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("LooserCompensationsPerEntity", this.LooserCompensationsPerEntity);
        this.TotalWarExhaustCompensation = serializer.SerializeElement<float>("TotalWarExhaustCompensation", this.TotalWarExhaustCompensation);
    }
}

/// <summary>
/// Notification for an incoming force-truce proposal; it mirrors the answered notification's
/// tribute and empire handling but adds the war instance and a dismiss rule.
/// </summary>
public class NotificationForceTruceProposed : GuiNotification
{
    private List<Empire> privateEmpiresWhichProvides;

    private List<Empire> privateEmpiresWhichReceives;

    private Empire privateEmpireWhichProposes;

    private int privateEmpireWhichProposesIndex;

    public NotificationForceTruceProposed()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<ForceTruceProposedNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
        this.WinnerCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        this.LooserCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        // Raises the inherited auto-dismiss count by one turn for proposals.
        this.TurnsBeforeAutoDismiss++;
    }

    /// <summary>
    /// Set from outside this class; until it is true, IsDismissible stays false and the proposal
    /// cannot be dismissed.
    /// </summary>
    public bool IsAnswered { get; set; }

    public override bool IsDismissible
    {
        get
        {
            return this.IsAnswered;
        }
    }

    public GameEntityGUID WarInstanceGUID { get; private set; }
    public DiplomaticTribute[] DiplomaticTributes { get; private set; }
    public List<Pair<GameEntityGUID, float>> WinnerCompensationsPerEntity { get; private set; }
    public List<Pair<GameEntityGUID, float>> LooserCompensationsPerEntity { get; private set; }

    public float WarExhaust { get; private set; }
    public float TotalWarExhaustCompensation { get; private set; }

    public List<Empire> EmpiresWhichProvides
    {
        get
        {
            if (this.privateEmpiresWhichProvides == null)
            {
                this.privateEmpiresWhichProvides = new List<Empire>();
                for (int index = 0; index < this.DiplomaticTributes.Length; index++)
                {
                    this.privateEmpiresWhichProvides.AddOnce(this.DiplomaticTributes[index].EmpireWhichProvides);
                }
            }
            return this.privateEmpiresWhichProvides;
        }
    }

    public List<Empire> EmpiresWhichReceives
    {
        get
        {
            if (this.privateEmpiresWhichReceives == null)
            {
                this.privateEmpiresWhichReceives = new List<Empire>();
                for (int index = 0; index < this.DiplomaticTributes.Length; index++)
                {
                    this.privateEmpiresWhichReceives.AddOnce(this.DiplomaticTributes[index].EmpireWhichReceives);
                }
            }
            return this.privateEmpiresWhichReceives;
        }
    }

    public float ResourceAmountTotal
    {
        get
        {
            float d = 0f;
            for (int index = 0; index < this.DiplomaticTributes.Length; index++)
            {
                d += this.DiplomaticTributes[index].ResourceAmountTotal;
            }
            return Mathf.Round(d);
        }
    }

    public float TotalDuration
    {
        get
        {
            float d = 0f;
            for (int index = 0; index < this.DiplomaticTributes.Length; index++)
            {
                if (this.DiplomaticTributes[index].TotalDuration > d)
                {
                    d = this.DiplomaticTributes[index].TotalDuration;
                }
            }
            return Mathf.Round(d);
        }
    }

    public bool IsWinner
    {
        get
        {
            return this.EmpiresWhichReceives.Contains(Gui.PlayerEmpire);
        }
    }

    /// <summary>
    /// Resolves lazily from the stored index exactly like EmpireWhichAnswered, and the setter
    /// likewise needs a non-null empire.
    /// </summary>
    public Empire EmpireWhichProposes
    {
        get
        {
            if (this.privateEmpireWhichProposes == null)
            {
                IGameService service = Services.GetService<IGameService>();
                if (service == null || service.Game == null)
                {
                    return null;
                }
                Game game = service.Game as Game;
                if (game.Empires == null)
                {
                    return null;
                }
                this.privateEmpireWhichProposes = game.Empires[this.privateEmpireWhichProposesIndex];
                this.privateEmpireWhichProposesIndex = this.privateEmpireWhichProposes.Index;
            }
            return this.privateEmpireWhichProposes;
        }
        set
        {
            this.privateEmpireWhichProposes = value;
            this.privateEmpireWhichProposesIndex = value.Index;
        }
    }

    /// <summary>
    /// Unlike the answered notification, this bind does not reject an event whose proposer is the
    /// receiving empire.
    /// </summary>
    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventForceTruceProposed eventForceTruceProposed = gameEvent as EventForceTruceProposed;
        if (eventForceTruceProposed == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        this.WarInstanceGUID = eventForceTruceProposed.WarInstanceGUID;
        this.DiplomaticTributes = eventForceTruceProposed.DiplomaticTributes;
        this.WarExhaust = eventForceTruceProposed.WarExhaust;
        this.EmpireWhichProposes = eventForceTruceProposed.EmpireWhichProposes;
        this.TotalWarExhaustCompensation = Mathf.Round(eventForceTruceProposed.TotalWarExhaustCompensation);
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceProposed.WinnerCompensationsPerEntity, this.WinnerCompensationsPerEntity);
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceProposed.LooserCompensationsPerEntity, this.LooserCompensationsPerEntity);
        return true;
    }

    public override void Unbind()
    {
        base.Unbind();
        this.privateEmpiresWhichProvides = null;
        this.privateEmpiresWhichReceives = null;
        this.DiplomaticTributes = null;
    }

    public override string GetDescription()
    {
        // The arguments, in order, are the player's own refusal cost, the player's per-turn
        // tribute amount and the longest tribute duration.
        return Gui.Localize(base.GetDescription(), new object[]
        {
            DepartmentOfTheTreasury.GetForceTruceRefusalCost(Gui.PlayerEmpire),
            this.GetResourceAmountPerTurn(Gui.PlayerEmpire, false, this.IsWinner),
            this.TotalDuration
        });
    }

    public string GetHeaderTitle()
    {
        // Returns the key itself, unlocalized; localizing it is left to the caller.
        return "%NotificationForceTruceProposedDescriptionHeader";
    }

    public override string GetTitle()
    {
        if (this.EmpireWhichProposes == null)
        {
            return base.GetTitle();
        }
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichProposes);
        string leaderName = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        return Gui.Localize(base.GetTitle(), new object[]
        {
            leaderName
        });
    }

    /// <summary>
    /// Same matching and rounding as in the answered notification: without grouping only the
    /// tributes the empire takes part in count, and with grouping it is all of them or none.
    /// </summary>
    public float GetResourceAmountPerTurn(Empire empire, bool group, bool receive)
    {
        float totalAmountPerTurn = 0f;
        for (int i = 0; i < this.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute diplomaticTribute = this.DiplomaticTributes[i];
            if (!group)
            {
                if (((diplomaticTribute.EmpireWhichReceives == empire && receive) || diplomaticTribute.EmpireWhichProvides == empire))
                {
                    totalAmountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
                }
            }
            else if ((this.EmpiresWhichReceives.Contains(empire) && receive) || this.EmpiresWhichProvides.Contains(empire))
            {
                totalAmountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
            }
        }
        return Mathf.Round(totalAmountPerTurn);
    }

    /// <summary>
    /// The war instance, the proposer's index and war exhaust are kept as attributes; the proposer
    /// is resolved again from the index after loading.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.WarInstanceGUID = serializer.SerializeAttribute<GameEntityGUID>("WarInstanceGUID", this.WarInstanceGUID);
        this.privateEmpireWhichProposesIndex = serializer.SerializeAttribute<int>("EmpireWhichProposesIndex", this.privateEmpireWhichProposesIndex);
        this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes);
        this.WinnerCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("WinnerCompensationsPerEntity", this.WinnerCompensationsPerEntity);
        this.LooserCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("LooserCompensationsPerEntity", this.LooserCompensationsPerEntity);
        this.TotalWarExhaustCompensation = serializer.SerializeElement<float>("TotalWarExhaustCompensation", this.TotalWarExhaustCompensation);
    }
}
