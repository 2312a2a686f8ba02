/*
 * One control banner toggle tied to a single GuiScreen. Its icon, tooltip and keyboard shortcut
 * come from the screen's type name, and its state mirrors whether the screen is shown. Clicks are
 * forwarded to the ControlBanner client. Bind must come before Refresh, which reads Screen. Unbind
 * removes the chroma handler, unregisters the tutorial targets and drops the references. Refresh
 * also shows extra indicators for the senate and diplomacy screens and, when the chroma SDK is
 * available, updates the shortcut key's lighting.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ControlBannerToggle : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveImage ImageIcon;

	public AgePrimitiveImage AdditionalIcon;

	public AgeTransform ContextualAlertGroup;

	public GuiHighlightBaseTarget HighlightTarget;

	public GuiTutorialDisablerTarget DisablerTarget;

	[HideInInspector]
	public ControlBanner Client;

	[HideInInspector]
	public GuiScreen Screen;

	/// <summary>
	/// Kept so that Unbind removes the handler from the same instance Bind subscribed to.
	/// </summary>
	private IChromaService chromaService;

	public void Bind(ControlBanner client, GuiScreen screen)
	{
		Client = client;
		Screen = screen;
		base.AgeTransform.AgeTooltip.Anchor = client.TogglesTable;
		ImageIcon.Image = Gui.GetTexture(Screen.GetType().Name, Gui.ImageSize.Small);
		// When present, the disabler target drives enabling through DisablerTarget_RefreshEnable,
		// and Refresh no longer calls RefreshEnabled directly.
		if (DisablerTarget != null && !DisablerTarget.Initialized)
		{
			DisablerTarget.OnRefresh = DisablerTarget_RefreshEnable;
		}
		chromaService = Gui.ChromaService;
		if (chromaService != null && chromaService.SdkAvailable)
		{
			chromaService.DefaultChromaColorChanged += ChromaService_DefaultChromaColorChanged;
		}
	}

	public void Unbind()
	{
		if (chromaService != null && chromaService.SdkAvailable)
		{
			chromaService.DefaultChromaColorChanged -= ChromaService_DefaultChromaColorChanged;
		}
		chromaService = null;
		if (HighlightTarget != null)
		{
			HighlightTarget.Unregister();
		}
		if (DisablerTarget != null)
		{
			DisablerTarget.OnRefresh = null;
			DisablerTarget.Unregister();
		}
		Client = null;
		Screen = null;
	}

	public void Refresh()
	{
		// Targets are registered lazily, keyed by the screen's full type name.
		if (HighlightTarget != null && !HighlightTarget.IsRegistered)
		{
			HighlightTarget.Specify(Screen.GetType().ToString());
		}
		if (DisablerTarget != null && !DisablerTarget.IsRegistered)
		{
			DisablerTarget.Specify(Screen.GetType().ToString());
		}
		Toggle.State = Screen.Shown;
		if (DisablerTarget != null)
		{
			DisablerTarget.Refresh();
		}
		else
		{
			RefreshEnabled();
		}
		// Resets the extra icon and alert first, so they stay hidden for every screen not handled
		// below.
		AdditionalIcon.Visible = false;
		AdditionalIcon.Image = null;
		AdditionalIcon.AgeTransform.AgeTooltip.Content = string.Empty;
		ContextualAlertGroup.Visible = false;
		if (Screen.GetType() == typeof(SenateScreen))
		{
			DepartmentOfDomesticAffairs agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Gui.AssertNotNull(agency);
			Senator primeSenator = agency.Senate.PrimeSenator;
			if (primeSenator != null)
			{
				AdditionalIcon.Visible = true;
				AdditionalIcon.Image = Gui.GetTexture(primeSenator.Politics.Name, Gui.ImageSize.Small);
				AdditionalIcon.TintColor = Gui.GetColor(primeSenator.Politics.Name);
				AdditionalIcon.AgeTransform.AgeTooltip.Content = "%SenateScreenAdditionalIconDescription";
			}
			// The alert appears only when new law slots exist and the screen can actually be
			// opened.
			if (agency.Senate.NumberOfNewlyActiveLawSlots > 0 && ((IGameplayLockedScreen)Screen).IsAccessible)
			{
				ContextualAlertGroup.Visible = true;
			}
		}
		else if (Screen is DiplomacyScreen)
		{
			IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
			Gui.AssertNotNull(service);
			if (((IGameplayLockedScreen)Screen).IsAccessible && service.HasNewlyAvailableTerms(Gui.PlayerEmpire))
			{
				ContextualAlertGroup.Visible = true;
			}
		}
		RefreshChroma();
	}

	public void RefreshChroma()
	{
		if (chromaService == null || !chromaService.SdkAvailable)
		{
			return;
		}
		// With no binding nothing changes. Before the game is ready the key gets the default color
		// and the keyboard is not updated. Afterwards it shows active when the toggle is on,
		// default when it is off, and disabled when the button is disabled or the view is not
		// normal.
		Cyrotor.Unity.Input.InputBinding inputBinding = Gui.InputOptionsService.GetInputBinding(Screen.GetType().Name);
		if (inputBinding != null)
		{
			if (!Gui.GuiGameWindowServiceAvailable || !Gui.GuiGameWindowService.GameReady)
			{
				chromaService.RecordChromaColorForInputBinding(chromaService.DefaultChromaColor, inputBinding);
				return;
			}
			if (base.AgeTransform.Enable && Gui.GuiGameWindowService.IsInNormalView)
			{
				chromaService.RecordChromaColorForInputBinding((!Toggle.State) ? chromaService.DefaultChromaColor : Gui.ChromaColors.Active, inputBinding);
			}
			else
			{
				chromaService.RecordChromaColorForInputBinding(Gui.ChromaColors.Disabled, inputBinding);
			}
			chromaService.UpdateChromaKeyboardKeys();
		}
	}

	/// <summary>
	/// Callback for the disabler target: gives it this transform and tooltip, then applies the
	/// normal enabled state.
	/// </summary>
	private void DisablerTarget_RefreshEnable(out AgeTransform target, out AgeTooltip tooltip)
	{
		target = base.AgeTransform;
		tooltip = base.AgeTransform.AgeTooltip;
		RefreshEnabled();
	}

	private void RefreshEnabled()
	{
		IGameplayLockedScreen gameplayLockedScreen = Screen as IGameplayLockedScreen;
		Cyrotor.StaticString screenName = Screen.GetType().Name;
		string tooltipText = $"{Gui.GetLocalizedTitle(screenName)}\n{Gui.GetLocalizedDescription(screenName)}";
		IInputOptionsService service = Services.GetService<IInputOptionsService>();
		Cyrotor.Unity.Input.InputBinding inputBinding = service.GetInputBinding(screenName);
		Gui.AddShortcutToLocalizedString(inputBinding, ref tooltipText);
		// A locked screen disables the button and wraps the tooltip with its failure info, unless
		// god mode is on.
		if (gameplayLockedScreen != null && !gameplayLockedScreen.IsAccessible && !GodGalaxyCursor.IsGuiInGodMode())
		{
			base.AgeTransform.Enable = false;
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(tooltipText, gameplayLockedScreen.InaccessibilityFailureInfo);
		}
		else
		{
			base.AgeTransform.Enable = true;
			base.AgeTransform.AgeTooltip.Content = tooltipText;
		}
	}

	private void OnToggleCb(GameObject obj = null)
	{
		// The toggle is set back to Screen.Shown, so clicking a locked screen changes nothing. The
		// client is called only when the screen is not lockable, is accessible, or god mode is on.
		Toggle.State = Screen.Shown;
		if (!(Screen is IGameplayLockedScreen gameplayLockedScreen) || gameplayLockedScreen.IsAccessible || GodGalaxyCursor.IsGuiInGodMode())
		{
			Client.OnControlBannerToggle(Screen);
		}
	}

	private void ChromaService_DefaultChromaColorChanged(object sender, EventArgs e)
	{
		RefreshChroma();
	}
}
