// The game's tutorial disabler target on a widget: registered with the tutorial GUI disabler, it turns the widget off while its key is disabled.
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiTutorialDisablerTarget : GuiBehaviour, IGuiTutorialDisablerTarget
{
	/// <summary>
	/// This is a fallback key. Register uses it only when TargetKey is still null or empty.
	/// </summary>
	public string TargetKeyName;

	public GuiTutorialDisablerTarget.RefreshEventHandler OnRefresh;

	public Action<IGuiTutorialDisablerTarget> OnRefreshManual;

	/// <summary>
	/// The handler hands back the button and tooltip to check. ApplyTargetProcess ignores the
	/// tooltip.
	/// </summary>
	public delegate void RefreshEventHandler(out AgeTransform button, out AgeTooltip tooltip);

	public StaticString TargetKey { get; private set; }

	public bool Initialized { get; private set; }

	public bool IsRegistered { get; private set; }

	/// <summary>
	/// An existing registration is dropped first, then the target registers again with the new key.
	/// </summary>
	public void Specify(StaticString targetKey)
	{
		if (this.IsRegistered)
		{
			this.Unregister();
		}
		this.TargetKey = targetKey;
		this.Register();
	}

	public void Register()
	{
		if (StaticString.IsNullOrEmpty(this.TargetKey) && !string.IsNullOrEmpty(this.TargetKeyName))
		{
			this.TargetKey = this.TargetKeyName;
		}
		// Initialized is set even when no service is found. IsRegistered becomes true only after
		// registration with the service.
		this.Initialized = true;
		ITutorialGuiDisabler service = Services.GetService<ITutorialGuiDisabler>();
		if (service != null)
		{
			service.RegisterTarget(this);
			this.IsRegistered = true;
		}
	}

	public void Unregister()
	{
		ITutorialGuiDisabler service = Services.GetService<ITutorialGuiDisabler>();
		if (service != null && this.IsRegistered)
		{
			service.UnregisterTarget(this);
		}
		this.IsRegistered = false;
	}

	public bool IsTargetDisabled()
	{
		ITutorialGuiDisabler service = Services.GetService<ITutorialGuiDisabler>();
		return service != null && !StaticString.IsNullOrEmpty(this.TargetKey) && service.IsKeyDisabled(this.TargetKey);
	}

	public void Refresh()
	{
		// A manual handler takes precedence, and OnRefresh is not called in that case.
		if (this.OnRefreshManual != null)
		{
			this.OnRefreshManual(this);
			return;
		}
		if (this.OnRefresh != null)
		{
			AgeTransform button;
			AgeTooltip tooltip;
			this.OnRefresh(out button, out tooltip);
			this.ApplyTargetProcess(button, tooltip);
		}
	}

	public void ApplyTargetProcess(AgeTransform button, AgeTooltip tooltip)
	{
		// This method only ever sets Enable to false and never sets it back to true.
		if (button != null && this.IsTargetDisabled())
		{
			button.Enable = false;
		}
	}

	/// <summary>
	/// After a reset of the disabler, Refresh runs again so the button follows the new key states.
	/// </summary>
	public void OnDisablerManagerReset()
	{
		this.Refresh();
	}
}
