/*
 * A notification base class that takes its look from the GUI element named after its runtime type
 * and carries a list of components that follow its life. The constructor sets the defaults and
 * then lets the type register its components. Bind stores the event and hands it to each component
 * in turn. Unbind clears the event and releases each component. Saving writes the notification's
 * own two attributes first and then each component's, so the registration order also fixes the
 * saved layout.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// A notification shown to the player about a game event: bound to the event it tells about, with
/// a title, a description, images, and the window that shows it.
/// </summary>
public abstract class GuiNotification : ISerializable
{
	/// <summary>
	/// Can be null when no element exists for the type name; the title, description and icon
	/// getters then return empty text or null.
	/// </summary>
	protected ExtendedGuiElement guiElement;

	/// <summary>
	/// Kept in registration order. Bind, Unbind and both serialize methods walk it front to back.
	/// </summary>
	private readonly System.Collections.Generic.List<NotificationComponent> components = new System.Collections.Generic.List<NotificationComponent>();

	protected GuiNotification()
	{
		this.TurnsBeforeAutoDismiss = 1;
		this.CanBeDelayed = true;
		// A notification read from a save is bound to no event: its look and components are its type's.
		this.guiElement = Gui.GetExtendedGuiElement(this.GetType().ToString());
		// A virtual call from the constructor, so a subclass override runs before that subclass's
		// constructor body has run.
		this.RegisterComponents();
	}

	/// <summary>
	/// Keys of the sounds played when the notification is shown for the first time, shown, hidden,
	/// or loaded with its event.
	/// </summary>
	public static class SoundTag
	{
		public static readonly StaticString OnShow = new StaticString("OnShow");

		public static readonly StaticString OnFirstShow = new StaticString("OnFirstShow");

		public static readonly StaticString OnHide = new StaticString("OnHide");

		public static readonly StaticString OnLoadEvent = new StaticString("OnLoadEvent");
	}

	public GameEvent RaisedEvent { get; private set; }

	public NotificationWindow NotificationWindow { get; set; }

	public bool AlreadyRead { get; set; }

	// Counted down each turn; the notification goes away at zero. Negative means never.
	public int TurnsBeforeAutoDismiss { get; set; }

	public bool ForceAutoPopup { get; set; }

	public virtual StaticString NotificationItemIconSize
	{
		get
		{
			return Gui.ImageSize.Small;
		}
	}

	public virtual bool SoftEndTurnBlocker
	{
		get
		{
			return false;
		}
	}

	public virtual bool CanBeDelayed { get; protected set; }

	public virtual ExtendedGuiElement GuiElement
	{
		get
		{
			return this.guiElement;
		}
	}

	public virtual bool HasLocation
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsDismissible
	{
		get
		{
			return true;
		}
	}

	public virtual bool HardEndTurnBlocker
	{
		get
		{
			return false;
		}
	}

	public virtual int Priority
	{
		get
		{
			return 0;
		}
	}

	public virtual bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsInvalid
	{
		get
		{
			return false;
		}
	}

	// The player's auto-popup choice, kept per notification type.
	public virtual bool AutoPopUp
	{
		get
		{
			IGuiNotificationOptionsService settings = Gui.GuiNotificationSettingsService;
			// With no settings service the status reads as off and a set is dropped.
			return settings != null && settings.GetAutoPopupStatus(this.GetType().ToString());
		}
		set
		{
			IGuiNotificationOptionsService settings = Gui.GuiNotificationSettingsService;
			if (settings != null)
			{
				settings.SetAutoPopupStatus(this.GetType().ToString(), value);
			}
		}
	}

	public virtual bool Bind(GameEvent gameEvent)
	{
		// Set before the null check, so Bind(null) also clears the previous event and returns
		// false.
		this.RaisedEvent = gameEvent;
		if (gameEvent == null)
		{
			return false;
		}
		for (int index = 0; index < this.components.Count; index++)
		{
			// The first failing component stops the loop: the components before it stay bound and
			// the ones after it are not bound.
			if (!this.components[index].Bind(gameEvent))
			{
				return false;
			}
		}
		return true;
	}

	public virtual void Unbind()
	{
		this.RaisedEvent = null;
		for (int index = 0; index < this.components.Count; index++)
		{
			this.components[index].Unbind();
		}
	}

	public virtual bool Load()
	{
		return true;
	}

	public virtual void Unload()
	{
	}

	public virtual void RegisterComponents()
	{
		// The base version only empties the list; an override that skips it keeps whatever is
		// already registered.
		this.components.Clear();
	}

	// The component is bound, unbound and saved together with this notification.
	protected T RegisterComponent<T>() where T : NotificationComponent, new()
	{
		// Matching uses "is T", so a component of a subclass of T also counts, and asking twice
		// returns the same instance.
		for (int index = 0; index < this.components.Count; index++)
		{
			if (this.components[index] is T)
			{
				return (T)this.components[index];
			}
		}
		T component = new T();
		this.components.Add(component);
		return component;
	}

	public virtual StaticString GetRawTitle()
	{
		return (this.guiElement != null) ? this.guiElement.Title : StaticString.Empty;
	}

	public virtual StaticString GetRawDescription()
	{
		return (this.guiElement != null) ? this.guiElement.Description : StaticString.Empty;
	}

	public virtual string GetTitle()
	{
		// Localized text; GetRawTitle gives the key itself.
		return (this.guiElement != null) ? Gui.Localize(this.guiElement.Title) : string.Empty;
	}

	public virtual string GetDescription()
	{
		return (this.guiElement != null) ? Gui.Localize(this.guiElement.Description) : string.Empty;
	}

	public virtual Texture2D GetImage()
	{
		return null;
	}

	public virtual Texture2D GetIcon(StaticString imageSize)
	{
		return (this.guiElement != null) ? Gui.GetTexture(this.guiElement, imageSize) : null;
	}

	public virtual void ShowLocation()
	{
	}

	// A notification raised once the turn is finished or locked gets one more turn of life.
	protected void AddLifeIfTurnIsPending()
	{
		System.Type stateType = Gui.GuiGameWindowService.CurrentGameClientStateType;
		// For example, a notification raised during GameClientState_Turn_Finished with the default
		// of 1 ends up with 2.
		if (stateType == typeof(GameClientState_Turn_Finished) || stateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			this.TurnsBeforeAutoDismiss++;
		}
	}

	public void Dismiss()
	{
		IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
		if (guiNotificationService != null)
		{
			guiNotificationService.DismissGuiNotification(this, false);
		}
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The serializer's result is assigned back to the property.
		this.AlreadyRead = serializer.SerializeAttribute<bool>("AlreadyRead", this.AlreadyRead);
		this.TurnsBeforeAutoDismiss = serializer.SerializeAttribute<int>("TurnsBeforeAutoDismiss", this.TurnsBeforeAutoDismiss);
		for (int index = 0; index < this.components.Count; index++)
		{
			// Component attributes come after the notification's own, in registration order.
			this.components[index].SerializeAttributes(serializer, versionProvider);
		}
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		for (int index = 0; index < this.components.Count; index++)
		{
			this.components[index].SerializeElements(serializer, versionProvider);
		}
	}
}
