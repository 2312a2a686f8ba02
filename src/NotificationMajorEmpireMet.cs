/*
 * Builds the diplomatic-interaction notification shown when a major empire is met. Bind takes the
 * seen empire from an EventMajorEmpireMet and keeps both the object and its index. Only the index
 * is serialized, so after a load the OtherEmpire getter fetches the empire again from the game's
 * empire list on first use. Title, description and icon all read OtherEmpire, so Bind or
 * deserialization must have set the index before they run. Location queries and display are handed
 * to a witness component.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class NotificationMajorEmpireMet : GuiNotification
{
	public NotificationMajorEmpireMet()
	{
		// The window lookup is asserted at once, so a missing window is reported when the
		// notification is constructed rather than when it is displayed.
		this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
		this.witnessComponent = this.RegisterComponent<NotificationComponentWitness>();
		// A notification created while the client is in the turn-finished or finished-and-locked
		// state gets one extra turn before auto-dismiss.
		if (Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_Finished) || Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			this.TurnsBeforeAutoDismiss++;
		}
	}
	~NotificationMajorEmpireMet()
	{
		this.witnessComponent = null;
	}
	public override bool HasLocation
	{
		get
		{
			// Works only once a witness component is registered; the constructor and
			// RegisterComponents both assign the field, and whichever ran last wins.
			return this.witnessComponent.HasLocation();
		}
	}
	public Empire OtherEmpire
	{
		get
		{
			// Lazy resolution for loaded notifications. If neither Bind nor deserialization set
			// the index, it is still 0, so the lookup returns the empire at index 0.
			if (this.privateOtherEmpire == null)
			{
				IGameService service = Services.GetService<IGameService>();
				Game game = service.Game as Game;
				this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
			}
			return this.privateOtherEmpire;
		}
		private set
		{
			this.privateOtherEmpire = value;
			// Assigning null leaves the previous index in place, so the getter later resolves the
			// empire from that index again.
			if (value != null)
			{
				this.otherEmpireIndex = value.Index;
			}
		}
	}
	public override void RegisterComponents()
	{
		base.RegisterComponents();
		// The field is replaced with the component registered here, overwriting any earlier
		// assignment.
		this.witnessComponent = this.RegisterComponent<NotificationComponentWitness>();
	}
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMajorEmpireMet eventMajorEmpireMet = gameEvent as EventMajorEmpireMet;
		if (eventMajorEmpireMet == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// The "as" cast yields null when the seen empire is not an Empire; Bind still succeeds,
		// and OtherEmpire then falls back to the stored index.
		this.OtherEmpire = (eventMajorEmpireMet.EmpireWhoHasBeenSeen as Empire);
		return true;
	}
	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true)
		});
	}
	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.OtherEmpire.Faction.MajorPopulationAffinity.Affinity, false)
		});
	}
	/// <summary>
	/// Small is swapped for SmallExtended and Medium for MediumExtended. Any other size, or a
	/// faction with no GUI entry, falls through to the base icon.
	/// </summary>
	public override Texture2D GetIcon(StaticString imageSize)
	{
		GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.OtherEmpire.Faction.Name, false);
		if (guiFaction != null)
		{
			if (imageSize == Gui.ImageSize.Small)
			{
				return guiFaction.GetImage(Gui.ImageSize.SmallExtended);
			}
			if (imageSize == Gui.ImageSize.Medium)
			{
				return guiFaction.GetImage(Gui.ImageSize.MediumExtended);
			}
		}
		return base.GetIcon(imageSize);
	}
	public override void ShowLocation()
	{
		this.witnessComponent.ShowLocation();
	}
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the index is persisted; the empire object is rebuilt on demand by the OtherEmpire
		// getter.
		this.otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
	}
	private NotificationComponentWitness witnessComponent;
	private Empire privateOtherEmpire;
	private int otherEmpireIndex;
}
