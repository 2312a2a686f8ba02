/*
 * Turns an EventMarketplaceAdvertisementPosted into an information notification naming the
 * advertiser and the item. Bind copies three plain values from the advertisement: empire index,
 * anonymity flag and item name. The same three are written as attributes, so a loaded notification
 * has everything Bind gave it. The advertiser's GuiEmpire is built from EmpireIndex on first
 * access and then cached. Anonymous notifications never touch it and use a localized
 * anonymous-empire title instead. Title and description pass the same arguments: {0} the empire
 * name, {1} the item title.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMarketplaceAdvertisementPosted : GuiNotification
{
	public NotificationMarketplaceAdvertisementPosted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	/// <summary>
	/// Set only by Bind or deserialization; GuiEmpire resolves the advertiser from it.
	/// </summary>
	public int EmpireIndex { get; private set; }
	public GuiEmpire GuiEmpire
	{
		get
		{
			// Built once and cached. If EmpireIndex changes after the first access, the cached
			// wrapper does not follow.
			if (this.guiEmpire == null)
			{
				IGameService service = Services.GetService<IGameService>();
				Gui.AssertNotNull(service);
				Game game = service.Game as Game;
				Gui.AssertNotNull(game);
				Empire empire = game.Empires[this.EmpireIndex];
				this.guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
			}
			return this.guiEmpire;
		}
	}
	public bool IsAnonymous { get; private set; }
	public StaticString ItemName { get; private set; }
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMarketplaceAdvertisementPosted eventMarketplaceAdvertisementPosted = gameEvent as EventMarketplaceAdvertisementPosted;
		if (eventMarketplaceAdvertisementPosted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Advertisements flagged as having no notification are rejected with a logged error, so
		// this notification is never bound to one.
		if (!eventMarketplaceAdvertisementPosted.Advertisement.HasNotification)
		{
			Gui.LogError("EventMarketplaceAdvertisementPosted.HasNotification = false, but it is getting bound to a GuiNotification.");
			return false;
		}
		this.EmpireIndex = eventMarketplaceAdvertisementPosted.Advertisement.EmpireIndex;
		this.IsAnonymous = eventMarketplaceAdvertisementPosted.Advertisement.IsAnonymous;
		this.ItemName = eventMarketplaceAdvertisementPosted.Advertisement.ItemName;
		return true;
	}
	public override string GetDescription()
	{
		// Anonymous listings hide the seller: the localized anonymous title fills {0}, and the
		// GuiEmpire lookup is skipped entirely.
		if (this.IsAnonymous)
		{
			return Gui.Localize(base.GetDescription(), new object[]
			{
				Gui.Localize("%NotificationMarketplaceAdvertisementAnonymousEmpireTitle"),
				Gui.GetLocalizedTitle(this.ItemName, false)
			});
		}
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, true, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.ItemName, false)
		});
	}
	public override string GetTitle()
	{
		// Same branching as GetDescription so that the title and body agree on whether the seller
		// is shown.
		if (this.IsAnonymous)
		{
			return Gui.Localize(base.GetTitle(), new object[]
			{
				Gui.Localize("%NotificationMarketplaceAdvertisementAnonymousEmpireTitle"),
				Gui.GetLocalizedTitle(this.ItemName, false)
			});
		}
		return Gui.Localize(base.GetTitle(), new object[]
		{
			this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, true, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.ItemName, false)
		});
	}
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The attribute names must stay stable, or saved notifications will not reload their
		// values.
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
		this.IsAnonymous = serializer.SerializeAttribute<bool>("IsAnonymous", this.IsAnonymous);
		this.ItemName = serializer.SerializeAttribute<StaticString>("ItemName", this.ItemName);
	}
	private GuiEmpire guiEmpire;
}
