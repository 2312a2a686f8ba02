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

	public Empire InspectedEmpire { get; private set; }

	public IList<ControlBannerToggle> Toggles
	{
		get
		{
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
			toggle.Unbind();
		}
		this.toggles.Clear();
		this.TogglesTable.DestroyAllChildren();
		base.Unload();
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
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

	protected override void Refresh()
	{
		base.Refresh();
		if (this.InspectedEmpire == null)
		{
			return;
		}
		foreach (ControlBannerToggle toggle in this.toggles)
		{
			toggle.Refresh();
		}
	}
}
