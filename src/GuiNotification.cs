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
	protected ExtendedGuiElement guiElement;

	protected GuiNotification()
	{
		this.TurnsBeforeAutoDismiss = -1;
	}

	public enum SoundTag
	{
		OnShow,
		OnFirstShow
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

	public virtual bool CanBeDelayed
	{
		get
		{
			return true;
		}
	}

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

	public virtual bool AutoPopUp
	{
		get
		{
			return false;
		}
	}

	public virtual bool Bind(GameEvent gameEvent)
	{
		this.RaisedEvent = gameEvent;
		return gameEvent != null;
	}

	public virtual void Unbind()
	{
		this.RaisedEvent = null;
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
	}

	public virtual string GetTitle()
	{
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
		this.AlreadyRead = serializer.SerializeAttribute<bool>("AlreadyRead", this.AlreadyRead);
		this.TurnsBeforeAutoDismiss = serializer.SerializeAttribute<int>("TurnsBeforeAutoDismiss", this.TurnsBeforeAutoDismiss);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
