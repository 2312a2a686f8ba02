/*
 * Builds one toggle per screen type when the panel loads and tears them down on Unload. It binds
 * to an inspected empire whose Refreshed event marks the panel dirty. While shown, it also listens
 * to the end-turn service and marks itself dirty on entering the main turn state. Refresh then
 * refreshes every toggle, but only while an empire is bound. OnControlBannerToggle shows a hidden
 * screen or hides a shown one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The banner of the game overlay holding the toggles that open the screens of the inspected empire.
/// </summary>
public class ControlBanner : GuiPanel
{
	// The screens the banner toggles, in its order.
	private static readonly Type[] ScreenTypes = new Type[] { typeof(EmpireScreen), typeof(SenateScreen), typeof(EconomyScreen), typeof(TechnologyScreen), typeof(MilitaryScreen), typeof(NarrativeScreen), typeof(AcademyScreen), typeof(DiplomacyScreen) };

	public AgeTransform TogglesTable;

	public Transform ControlBannerTogglePrefab;

	private readonly List<ControlBannerToggle> toggles = new List<ControlBannerToggle>();

	private IEndTurnService endTurnService;

	public Empire InspectedEmpire { get; private set; }

	public IList<ControlBannerToggle> Toggles
	{
		get
		{
			// Builds a new read-only wrapper over the same list on every read.
			return this.toggles.AsReadOnly();
		}
	}

	public override void Load()
	{
		base.Load();
		GuiManager guiManager = (GuiManager)Gui.GuiService;
		foreach (Type screenType in ControlBanner.ScreenTypes)
		{
			GuiScreen screen = guiManager.GetWindow(screenType) as GuiScreen;
			ControlBannerToggle toggle = this.TogglesTable.InstantiateChild<ControlBannerToggle>(this.ControlBannerTogglePrefab, screenType.Name + "Toggle");
			// The switch calls the method named OnToggleCb on the toggle's own game object.
			toggle.Toggle.OnSwitchObject = toggle.gameObject;
			toggle.Toggle.OnSwitchMethod = "OnToggleCb";
			toggle.Bind(this, screen);
			this.toggles.Add(toggle);
		}
	}

	public override void Unload()
	{
		foreach (ControlBannerToggle toggle in this.toggles)
		{
			// Each toggle is unbound before the table's children, which are the toggles' objects,
			// are destroyed.
			toggle.Unbind();
		}
		this.toggles.Clear();
		this.TogglesTable.DestroyAllChildren();
		base.Unload();
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.InspectedEmpire.Refreshed += this.InspectedEmpire_Refreshed;
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		// Works with no empire bound; a handler is removed only from a bound empire.
		if (this.InspectedEmpire != null)
		{
			this.InspectedEmpire.Refreshed -= this.InspectedEmpire_Refreshed;
		}
		this.InspectedEmpire = null;
	}

	public void OnControlBannerToggle(GuiScreen screen)
	{
		if (screen.Shown)
		{
			Gui.GuiService.HideWindow(screen);
		}
		else
		{
			Gui.GuiService.ShowWindow(screen);
		}
		this.Dirty = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.endTurnService = Services.GetService<IEndTurnService>();
		// This subscription is paired with its removal in OnEndHide.
		this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
	}

	protected override void OnEndHide()
	{
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// With no inspected empire, the toggles keep their last state.
		if (this.InspectedEmpire == null)
		{
			return;
		}
		foreach (ControlBannerToggle toggle in this.toggles)
		{
			toggle.Refresh();
		}
	}

	// The toggles' locks read the turn's state and the inspected empire's: the home founded, a technology researched.
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}

	private void InspectedEmpire_Refreshed(object sender)
	{
		this.Dirty = true;
	}
}
