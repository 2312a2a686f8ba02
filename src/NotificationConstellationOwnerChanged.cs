/*
 * Notifies the player of gaining or losing control of a constellation. Bind copies the
 * lost-control and previous-contestant flags and the constellation. The constellation is held both
 * as an object and as a GUID. Only the GUID is serialized, and the getter resolves it lazily
 * through the entity repository. GuiElement picks a variant by appending "Lost" or "Gained" to the
 * type name, so image, icon and title follow the direction. When control is lost, the description
 * chooses between two fixed keys; when it is gained, it uses the element's description.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Prophet;


public class NotificationConstellationOwnerChanged : GuiNotification
{
    private GameEntityGUID constellationGUID;
    /// <summary>
    /// Cache for the resolved constellation; null until assigned or looked up.
    /// </summary>
    private Constellation privateConstellation;

    public NotificationConstellationOwnerChanged()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<ConstellationEventNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public bool PlayerLostControl { get; private set; }
    public bool HadPreviousContestant { get; private set; }

    public Constellation Constellation
    {
        get
        {
            // The repository is queried only while the cache is null. If the lookup fails or the
            // entity is not a Constellation, the cache stays null and the next access queries
            // again.
            if (this.privateConstellation == null)
            {
                var empireRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();

                IGameEntity constellation;
                if (!empireRepositoryService.TryGetValue(this.constellationGUID, out constellation))
                {
                    Diagnostics.LogError("Could not retrieve entity '{0}'", this.constellationGUID);
                }

                this.privateConstellation = constellation as Constellation;
            }
            return privateConstellation;
        }
        private set
        {
            // Assigning null sets the GUID to GameEntityGUID.Zero.
            this.constellationGUID = (value != null) ? value.GUID : GameEntityGUID.Zero;
            this.privateConstellation = value;
        }
    }

    public override ExtendedGuiElement GuiElement
    {
        get
        {
            // The element is looked up once and cached, so PlayerLostControl must already hold its
            // final value on first access; later changes do not switch the variant.
            if (this.guiElement == null)
            {
                // For a lost constellation this looks up
                // "NotificationConstellationOwnerChangedLost"; otherwise the suffix is "Gained".
                this.guiElement = Gui.GetExtendedGuiElement(string.Format("{0}{1}", this.GetType().ToString(), this.PlayerLostControl ? "Lost" : "Gained"));
                if (this.guiElement == null)
                {
                    Gui.LogWarning("Could not find GuiElement for '{0}'", this.GetType().ToString());
                }
            }

            return this.guiElement;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        var constellationOwnerChanged = gameEvent as EventConstellationOwnerChanged;
        Gui.AssertNotNull(constellationOwnerChanged);

        var allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Gui.AssertNotNull(allianceRepositoryService);


        this.PlayerLostControl = constellationOwnerChanged.ContestantLostControl;
        this.HadPreviousContestant = constellationOwnerChanged.HadPreviousContestant;
        // Set through the private setter, which records the GUID as well as the object.
        this.Constellation = constellationOwnerChanged.Constellation;

        return true;
    }

    public override Texture2D GetImage()
    {
        // Passes a null default texture when the element has none.
        return Gui.GetTexture(this.GuiElement, Gui.ImageSize.Large, (Texture2D)null);
    }

    public override Texture2D GetIcon(StaticString imageSize)
    {
        return Gui.GetTexture(this.GuiElement, imageSize, (Texture2D)null);
    }

    public override string GetTitle()
    {
        return Gui.Localize(this.GuiElement.Title, this.Constellation.LocalizedName);
    }

    public override string GetDescription()
    {
        if (this.PlayerLostControl)
        {
            // The two loss texts differ only in whether a previous contestant existed; both
            // receive the constellation name.
            if (this.HadPreviousContestant)
            {
                return Gui.Localize("%NotificationConstellationOwnerChangedLostToEntityDescription", this.Constellation.LocalizedName);
            }
            else
            {
                return Gui.Localize("%NotificationConstellationOwnerChangedLostDescription", this.Constellation.LocalizedName);
            }
        }
        else
        {
            // A gain uses the description of the "Gained" element variant.
            return Gui.Localize(this.GuiElement.Description, this.Constellation.LocalizedName);
        }
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.PlayerLostControl = serializer.SerializeElement<bool>("PlayerLostControl", this.PlayerLostControl);
        this.HadPreviousContestant = serializer.SerializeElement<bool>("HadPreviousContestant", this.HadPreviousContestant);
        // Only the GUID is restored; the Constellation getter resolves the object on first use.
        this.constellationGUID = serializer.SerializeElement<GameEntityGUID>("ConstellationGUID", this.constellationGUID);
    }
}
