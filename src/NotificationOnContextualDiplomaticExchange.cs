/*
 * Shows one step of a contextual diplomatic exchange between two empires, and can hold up the end
 * of turn while that step still awaits an answer. Bind copies the exchange and a snapshot of its
 * current term, active side and last choice. The exchange is kept as a GUID that is serialized and
 * resolved again from the entity repository on demand. Subscribing to the exchange's Released
 * event lets the notification dismiss itself once the exchange goes away. Text and image are taken
 * from the empire opposite the active side.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using System;
using UnityEngine;

public class NotificationOnContextualDiplomaticExchange : GuiNotification
{
    /// <summary>
    /// Cached live exchange; only exchangeGUID is serialized, so this is null after loading until
    /// the Exchange getter resolves it.
    /// </summary>
    private ContextualDiplomaticExchange exchange;
    private GameEntityGUID exchangeGUID;
    private ContextualDiplomaticTermChoice lastChoice;

    public NotificationOnContextualDiplomaticExchange()
    {
        NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
        // Starting from empty names means LastChoice skips its lookup until Bind or
        // deserialization supplies a term.
        LastTermName = StaticString.Empty;
        LastChoiceName = StaticString.Empty;
    }

    public override bool IsDismissible
    {
        get
        {
            // The notification can be dismissed unless the exchange is still on the exact term it
            // was made for and that term offers choices. E.g. once the exchange moves to another
            // term, the name comparison fails and dismissal is allowed. Running out of
            // auto-dismiss turns also allows it.
            return Exchange == null || Exchange.CurrentTermDefinition == null || !(Exchange.CurrentTermName == CurrentTermName) || Exchange.CurrentTermDefinition.Choices.Length == 0 || TurnsBeforeAutoDismiss <= 0;
        }
    }

    public override bool HardEndTurnBlocker
    {
        get
        {
            // Blocks the end of turn exactly while the notification cannot be dismissed.
            return !IsDismissible;
        }
    }

    public override bool IsInvalid
    {
        get
        {
            return Exchange == null;
        }
    }

    public ContextualDiplomaticExchange Exchange
    {
        get
        {
            // The lookup runs only when a GUID was recorded and nothing is cached; a failed lookup
            // returns null and is retried on the next read.
            if (exchangeGUID.IsValid && exchange == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);
                if (!service.TryGetValue<ContextualDiplomaticExchange>(exchangeGUID, out exchange))
                {
                    return null;
                }
                // The subscription is made again after resolving from the GUID, because a
                // deserialized notification never went through the setter.
                exchange.Released += ContextualDiplomaticExchange_Released;
            }
            return exchange;
        }
        private set
        {
            // Unsubscribing from the previous exchange keeps it from dismissing this notification
            // later.
            if (exchange != null)
            {
                exchange.Released -= ContextualDiplomaticExchange_Released;
            }
            exchange = value;
            if (exchange != null)
            {
                exchangeGUID = exchange.GUID;
                exchange.Released += ContextualDiplomaticExchange_Released;
            }
        }
    }

    public StaticString CurrentTermName { get; private set; }

    public bool FirstEmpireIsActive { get; private set; }

    public StaticString LastTermName { get; private set; }

    public StaticString LastChoiceName { get; private set; }

    public bool LastChoiceWasPositive { get; private set; }

    public ContextualDiplomaticTermChoice LastChoice
    {
        get
        {
            // Resolved once from the term definition database. An unknown term logs an error and
            // clears LastTermName so the lookup is not repeated. A choice name absent from the
            // term's choices leaves the result null.
            if (lastChoice == null && !StaticString.IsNullOrEmpty(LastTermName))
            {
                IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
                Game.AssertNotNull<IDatabase<ContextualDiplomaticTermDefinition>>(database);
                ContextualDiplomaticTermDefinition lastTermDefinition;
                if (!database.TryGetValue(LastTermName, out lastTermDefinition))
                {
                    Game.LogError("Could not retrieve ContextualDiplomaticTermDefinition '{0}'", new object[]
                    {
                        LastTermName
                    });
                    LastTermName = StaticString.Empty;
                    return lastChoice;
                }
                for (int i = 0; i < lastTermDefinition.Choices.Length; i++)
                {
                    if (lastTermDefinition.Choices[i].Name == LastChoiceName)
                    {
                        lastChoice = lastTermDefinition.Choices[i];
                        break;
                    }
                }
            }
            return lastChoice;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnContextualDiplomaticExchange eventOnContextualDiplomaticExchange = gameEvent as EventOnContextualDiplomaticExchange;
        if (eventOnContextualDiplomaticExchange == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        Exchange = eventOnContextualDiplomaticExchange.Exchange;
        // Term and choice values are copied now, so IsDismissible can compare the exchange's live
        // term with this copy.
        CurrentTermName = Exchange.CurrentTermName;
        FirstEmpireIsActive = Exchange.FirstEmpireIsActive;
        // Null names become empty so LastChoice treats them as absent.
        LastTermName = (Exchange.LastTermName ?? StaticString.Empty);
        LastChoiceName = (Exchange.LastChoiceName ?? StaticString.Empty);
        LastChoiceWasPositive = Exchange.LastChoiceWasPositive;
        return true;
    }

    public override string GetTitle()
    {
        if (Exchange == null)
        {
            return base.GetTitle();
        }
        // With a current term, the title is that term's localized title. Without one, a
        // final-reaction key is used, with the demand variant when the exchange has dynamic effect
        // contexts.
        if (!string.IsNullOrEmpty(CurrentTermName))
        {
            return Exchange.Format(FirstEmpireIsActive, Gui.GetLocalizedTitle(CurrentTermName, false));
        }
        return Exchange.Format(FirstEmpireIsActive, Gui.Localize((Exchange.DynamicEffectContextsCount > 0) ? "%ContextualFinalReactionDemandTitle" : "%ContextualFinalReactionTitle", new object[0]));
    }

    public override string GetDescription()
    {
        if (Exchange == null)
        {
            return base.GetDescription();
        }
        // The speaking empire is the one opposite the active side: SecondEmpire when
        // FirstEmpireIsActive is true, otherwise FirstEmpire.
        GuiEmpire empire = Gui.GuiWrapperProviderService.GetGuiEmpire(FirstEmpireIsActive ? Exchange.SecondEmpire : Exchange.FirstEmpire);
        string textWithSuffix;
        if (!string.IsNullOrEmpty(Exchange.MoodMessageOverride))
        {
            // A mood override takes precedence over the term text; e.g. override X gives
            // %ContextualXDialogue, tried first with the faction's localization suffix and then
            // without it.
            string moodDialogueKey = "%Contextual" + Exchange.MoodMessageOverride + "Dialogue";
            if (empire != null && Gui.TryLocalize(moodDialogueKey + empire.FactionNameLocalizationSuffix, out textWithSuffix))
            {
                return textWithSuffix;
            }
            return Gui.Localize(moodDialogueKey, new object[0]);
        }
        else
        {
            if (!string.IsNullOrEmpty(CurrentTermName))
            {
                string description = Gui.GetDescription(CurrentTermName);
                // Faction-specific text is preferred when the suffixed key localizes; otherwise
                // the plain term description is used.
                if (empire == null || !Gui.TryLocalize(description + empire.FactionNameLocalizationSuffix, out textWithSuffix))
                {
                    textWithSuffix = Gui.Localize(description, new object[0]);
                }
                return Exchange.Format(FirstEmpireIsActive, textWithSuffix);
            }
            // With no current term, the reaction line is keyed by the last choice name, e.g.
            // %CReactionDialogue for a choice named C.
            return Exchange.Format(FirstEmpireIsActive, Gui.Localize("%" + LastChoiceName + "ReactionDialogue", new object[0]));
        }
    }

    public override Texture2D GetImage()
    {
        if (Exchange != null)
        {
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(FirstEmpireIsActive ? Exchange.SecondEmpire : Exchange.FirstEmpire);
            if (guiEmpire != null)
            {
                return guiEmpire.GuiFaction.GetImage(Gui.ImageSize.Mood);
            }
        }
        return base.GetImage();
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Only the GUID is written for the exchange; the Exchange getter restores the Released
        // subscription on first access.
        exchangeGUID = serializer.SerializeAttribute<GameEntityGUID>("ExchangeGUID", exchangeGUID);
        CurrentTermName = serializer.SerializeAttribute<StaticString>("CurrentTermName", CurrentTermName);
        FirstEmpireIsActive = serializer.SerializeAttribute<bool>("FirstEmpireIsActive", FirstEmpireIsActive);
        LastTermName = serializer.SerializeAttribute<StaticString>("LastTermName", LastTermName);
        LastChoiceName = serializer.SerializeAttribute<StaticString>("LastChoiceName", LastChoiceName);
        LastChoiceWasPositive = serializer.SerializeAttribute<bool>("LastChoiceWasPositive", LastChoiceWasPositive);
    }

    private void ContextualDiplomaticExchange_Released(object sender, EventArgs e)
    {
        IGuiNotificationService service = Services.GetService<IGuiNotificationService>();
        // The notification is dismissed through the service only in game, and only when both a
        // window and the service are available.
        if (NotificationWindow != null && Gui.IsInGame && service != null)
        {
            NotificationWindow.Dirty = false;
            service.DismissGuiNotification(this, true);
        }
    }
}
