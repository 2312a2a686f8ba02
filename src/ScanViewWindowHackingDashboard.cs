/*
 * Runs the hacking dashboard of the scan view: three toggles choose between placing a hacking
 * operation, picking a defensive program and picking an offensive program, with at most one mode
 * active. Refresh rebuilds the two program lists from the wrapped programs the empire is not
 * barred from, fills both menus, and enables or disables each toggle with failure tooltips. Mode
 * changes open or close the matching menu. Together with the cursor service, they keep the cursor
 * in step: leaving all modes restores the scan cursor, and any switch to the scan cursor drops the
 * active mode.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScanViewWindowHackingDashboard : ScanViewWindowSection
{
	/// <summary>
	/// Values double as indices into Toggles: HackingOperation is 0, DefensiveProgram 1 and
	/// OffensiveProgram 2, while None (-1) matches no toggle.
	/// </summary>
	public enum HackingMode
	{
		None = -1,
		HackingOperation,
		DefensiveProgram,
		OffensiveProgram
	}

	public AgePrimitiveLabel TitleLabel;
	public AgeControlToggle[] Toggles;
	public AgeTransform HackingOperationModeToggle;
	public AgeTransform HackingOperationHighlight;
	public Transform DefensiveProgramLinePrefab;
	public GuiPanel DefensiveProgramMenu;
	public AgeTransform DefensiveProgramMenuToggle;
	public AgeTransform DefensiveProgramMenuToggleHourglass;
	public AgeTransform DefensiveProgramMenuToggleFireball;
	public Transform OffensiveProgramLinePrefab;
	public GuiPanel OffensiveProgramMenu;
	public AgeTransform OffensiveProgramMenuToggle;
	public AgeTransform OffensiveProgramMenuToggleHourglass;
	public AgeTransform OffensiveProgramMenuToggleFireball;

	private ICursorService privateCursorService;

	private List<GuiHackingProgram> defensiveHackingPrograms = new List<GuiHackingProgram>();

	private List<GuiHackingProgram> offensiveHackingPrograms = new List<GuiHackingProgram>();

	/// <summary>
	/// Scratch list reused for each failure check in Refresh; it is cleared before every use.
	/// </summary>
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	/// <summary>
	/// Name of the program picked from a menu; reset to empty on any mode toggle.
	/// </summary>
	public StaticString SelectedProgramName
	{
		get;
		private set;
	}

	public ScanViewWindowHackingDashboard.HackingMode ActiveMode
	{
		get;
		private set;
	}

	private ICursorService CursorService
	{
		get
		{
			return this.privateCursorService;
		}
		// Moves the cursor-changed handler from the old service to the new one; null only detaches
		// it.
		set
		{
			if (this.privateCursorService != null)
			{
				this.privateCursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}
			this.privateCursorService = value;
			if (this.privateCursorService != null)
			{
				this.privateCursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
			}
		}
	}

	public void OnToggleMode(ScanViewWindowHackingDashboard.HackingMode mode)
	{
		// Selecting the active mode again turns it off. The menus open or close from the lists
		// built by the previous Refresh, since Refresh runs afterwards.
		this.ActiveMode = ((this.ActiveMode == mode) ? ScanViewWindowHackingDashboard.HackingMode.None : mode);
		this.SelectedProgramName = StaticString.Empty;
		this.RefreshProgramMenu(this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.DefensiveProgram, this.defensiveHackingPrograms, this.DefensiveProgramMenu, false);
		this.RefreshProgramMenu(this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.OffensiveProgram, this.offensiveHackingPrograms, this.OffensiveProgramMenu, false);
		this.Refresh();
		// Leaving every mode puts the scan cursor back, unless it is already the current cursor.
		if (this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.None && this.CursorService.CurrentCursor.GetType() != typeof(ScanGalaxyCursor))
		{
			this.CursorService.ChangeCursor(typeof(ScanGalaxyCursor), new object[0]);
		}
	}

	public override void Load(GuiWindow client)
	{
		base.Load(client);
		this.CursorService = Services.GetService<ICursorService>();
	}

	public override void Unload()
	{
		this.CursorService = null;
		// Program lines are unbound before the lists that back them are cleared.
		foreach (HackingProgramLine offensiveProgramLine in this.OffensiveProgramMenu.AgeTransform.GetChildren<HackingProgramLine>(true))
		{
			offensiveProgramLine.Unbind();
		}
		foreach (HackingProgramLine defensiveProgramLine in this.DefensiveProgramMenu.AgeTransform.GetChildren<HackingProgramLine>(true))
		{
			defensiveProgramLine.Unbind();
		}
		this.defensiveHackingPrograms.Clear();
		this.offensiveHackingPrograms.Clear();
		base.Unload();
	}

	public override void OnShow(bool instant)
	{
		base.OnShow(instant);
		// Every show starts with no mode; Refresh runs before the menus so their lists are
		// current, and with mode None both menus close.
		this.ActiveMode = ScanViewWindowHackingDashboard.HackingMode.None;
		this.Refresh();
		this.RefreshProgramMenu(this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.DefensiveProgram, this.defensiveHackingPrograms, this.DefensiveProgramMenu, false);
		this.RefreshProgramMenu(this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.OffensiveProgram, this.offensiveHackingPrograms, this.OffensiveProgramMenu, false);
	}

	public override void OnHide(bool instant)
	{
		base.OnHide(instant);
		// Hiding closes both menus instantly.
		this.RefreshProgramMenu(false, this.defensiveHackingPrograms, this.DefensiveProgramMenu, true);
		this.RefreshProgramMenu(false, this.offensiveHackingPrograms, this.OffensiveProgramMenu, true);
	}

	public override void Refresh()
	{
		base.Refresh();
		// Only the toggle whose index equals the active mode is on; for example, DefensiveProgram
		// turns on toggle 1.
		for (int i = 0; i < this.Toggles.Length; i++)
		{
			this.Toggles[i].State = (i == (int)this.ActiveMode);
		}
		// The title key comes from the mode name, for example
		// %HackingDashboardOffensiveProgramTitle; None gives %HackingDashboardNoneTitle.
		this.TitleLabel.Text = Gui.Localize(string.Format("%HackingDashboard{0}Title", this.ActiveMode.ToString()));
		IHackingService service = Services.GetService<IHackingService>();
		int empireRegularHackingOperationsCount = service.GetEmpireRegularHackingOperationsCount(base.Empire);
		int maximumOperationsCount = (int)base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
		string operationToggleDescription = Gui.Localize("%HackingDashboardHackingOperationDescription");
		this.failureInfosCache.Clear();
		// One instance is shared by all three home-system checks below.
		FailureInfo noHomeSystemFailure = new FailureInfo(FailureFlags.NoHomeSystem);
		// A missing home system takes precedence, and the operation cap is checked only otherwise;
		// for example, 3 regular operations with a maximum of 3 disable the toggle.
		if (!base.Empire.HasHomeSystem)
		{
			this.failureInfosCache.Add(noHomeSystemFailure);
		}
		else if (empireRegularHackingOperationsCount >= maximumOperationsCount)
		{
			this.failureInfosCache.Add(new FailureInfo(FailureFlags.HackingOperationCountCapped, new object[]
			{
				maximumOperationsCount
			}));
		}
		this.HackingOperationModeToggle.Enable = (this.failureInfosCache.Count == 0);
		this.HackingOperationModeToggle.AgeTooltip.Content = Gui.FormatFailureInfos(operationToggleDescription, this.failureInfosCache, Gui.Rounding.None);
		this.defensiveHackingPrograms.Clear();
		this.offensiveHackingPrograms.Clear();
		// Programs whose launch check reports the discard flag are left out of both menus, while
		// other failures still list the program. Definitions that are neither defensive nor
		// offensive are skipped.
		foreach (GuiHackingProgram guiHackingProgram in Gui.GuiWrapperProviderService.GuiHackingPrograms)
		{
			this.failureInfosCache.Clear();
			guiHackingProgram.ProgramDefinition.CanBeLaunched(base.Empire, null, null, false, this.failureInfosCache);
			if (!FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfosCache))
			{
				if (guiHackingProgram.ProgramDefinition is DefenseHackingProgramDefinition)
				{
					this.defensiveHackingPrograms.Add(guiHackingProgram);
				}
				else if (guiHackingProgram.ProgramDefinition is OffenseHackingProgramDefinition)
				{
					this.offensiveHackingPrograms.Add(guiHackingProgram);
				}
			}
		}
		this.OffensiveProgramMenu.AgeTransform.ReserveChildren(this.offensiveHackingPrograms.Count, this.OffensiveProgramLinePrefab, "OffensiveProgramLine");
		this.OffensiveProgramMenu.AgeTransform.RefreshChildrenIList(this.offensiveHackingPrograms, new AgeTransform.RefreshTableItem<GuiHackingProgram>(this.BindProgramLine));
		this.OffensiveProgramMenu.AgeTransform.ArrangeChildren(false);
		this.OffensiveProgramMenu.AgeTransform.StrictVisibility = true;
		this.failureInfosCache.Clear();
		// Each menu toggle is disabled without a home system or when its list is empty.
		if (!base.Empire.HasHomeSystem)
		{
			this.failureInfosCache.Add(noHomeSystemFailure);
		}
		else if (this.offensiveHackingPrograms.Count == 0)
		{
			this.failureInfosCache.Add(new FailureInfo(FailureFlags.NoAvailablePrograms));
		}
		this.OffensiveProgramMenuToggle.Enable = (this.failureInfosCache.Count == 0);
		this.OffensiveProgramMenuToggle.AgeTooltip.Content = Gui.FormatFailureInfos("%HackingDashboardOffensiveProgramDescription", this.failureInfosCache, Gui.Rounding.None);
		// The hourglass and fireball markers show while a program cursor is active.
		this.OffensiveProgramMenuToggleHourglass.Visible = (this.CursorService.CurrentCursor is HackingProgramCursor);
		this.OffensiveProgramMenuToggleFireball.Visible = this.OffensiveProgramMenuToggleHourglass.Visible;
		this.DefensiveProgramMenu.AgeTransform.ReserveChildren(this.defensiveHackingPrograms.Count, this.DefensiveProgramLinePrefab, "DefensiveProgramLine");
		this.DefensiveProgramMenu.AgeTransform.RefreshChildrenIList(this.defensiveHackingPrograms, new AgeTransform.RefreshTableItem<GuiHackingProgram>(this.BindProgramLine));
		this.DefensiveProgramMenu.AgeTransform.ArrangeChildren(false);
		this.DefensiveProgramMenu.AgeTransform.StrictVisibility = true;
		this.failureInfosCache.Clear();
		if (!base.Empire.HasHomeSystem)
		{
			this.failureInfosCache.Add(noHomeSystemFailure);
		}
		else if (this.defensiveHackingPrograms.Count == 0)
		{
			this.failureInfosCache.Add(new FailureInfo(FailureFlags.NoAvailablePrograms));
		}
		this.DefensiveProgramMenuToggle.Enable = (this.failureInfosCache.Count == 0);
		this.DefensiveProgramMenuToggle.AgeTooltip.Content = Gui.FormatFailureInfos("%HackingDashboardDefensiveProgramDescription", this.failureInfosCache, Gui.Rounding.None);
		this.DefensiveProgramMenuToggleHourglass.Visible = (this.CursorService.CurrentCursor is HackingProgramCursor);
		this.DefensiveProgramMenuToggleFireball.Visible = this.DefensiveProgramMenuToggleHourglass.Visible;
	}

	public void RequestHackingOperationHighlight()
	{
		// Resets the highlight's modifiers and starts them again, so each call replays the effect
		// from the beginning.
		this.HackingOperationHighlight.ResetAllModifiers(true, true, false);
		this.HackingOperationHighlight.StartAllModifiers(true, true);
	}

	/// <summary>
	/// Used when Refresh rebuilds the lists: binds each line to its program, then refreshes it for
	/// the empire.
	/// </summary>
	private void BindProgramLine(AgeTransform tableItem, GuiHackingProgram guiProgram, int index)
	{
		HackingProgramLine component = tableItem.GetComponent<HackingProgramLine>();
		if (component != null)
		{
			component.Bind(guiProgram);
			component.Refresh(base.Empire);
		}
	}

	/// <summary>
	/// Used when a menu opens: the lines are already bound, so only their state is refreshed.
	/// </summary>
	private void RefreshProgramLine(AgeTransform tableItem, GuiHackingProgram guiProgram, int index)
	{
		HackingProgramLine component = tableItem.GetComponent<HackingProgramLine>();
		if (component != null)
		{
			component.Refresh(base.Empire);
		}
	}

	private void RefreshProgramMenu(bool show, List<GuiHackingProgram> guiPrograms, GuiPanel menu, bool instant = false)
	{
		// Acts only when the requested state differs from the current one, so repeated calls do
		// not replay the animations. Each line is animated with its position in the menu.
		if (menu.Shown != show)
		{
			if (show)
			{
				menu.AgeTransform.RefreshChildrenIList(guiPrograms, new AgeTransform.RefreshTableItem<GuiHackingProgram>(this.RefreshProgramLine));
				menu.Show(instant);
			}
			else
			{
				menu.Hide(instant);
			}
			int lineIndex = 0;
			foreach (HackingProgramLine programLine in menu.AgeTransform.GetChildren<HackingProgramLine>(true))
			{
				programLine.Animate(show, lineIndex++);
			}
		}
	}

	private void OnToggleHackingOperationModeCb(GameObject obj)
	{
		this.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.HackingOperation);
		Gui.PlaySound(562550288u);
		// Only the operation mode changes the cursor here; if the toggle turned the mode off,
		// OnToggleMode has already restored the scan cursor.
		if (this.ActiveMode == ScanViewWindowHackingDashboard.HackingMode.HackingOperation)
		{
			this.CursorService.ChangeCursor(typeof(HackingOperationCursor), new object[0]);
		}
	}

	private void OnToggleDefensiveProgramModeCb(GameObject obj)
	{
		this.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.DefensiveProgram);
		Gui.PlaySound(562550288u);
	}

	private void OnToggleOffensiveProgramModeCb(GameObject obj)
	{
		this.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.OffensiveProgram);
		Gui.PlaySound(562550288u);
	}

	private void OnClickProgram(StaticString programName)
	{
		// Switches to the program cursor carrying the program name, closes both menus and shows
		// the markers at once instead of waiting for Refresh. The active mode is kept, since
		// CursorService_CursorChanged reacts only to the scan cursor.
		ICursorService service = Services.GetService<ICursorService>();
		service.ChangeCursor(typeof(HackingProgramCursor), new object[]
		{
			programName
		});
		this.SelectedProgramName = programName;
		this.RefreshProgramMenu(false, this.defensiveHackingPrograms, this.DefensiveProgramMenu, false);
		this.RefreshProgramMenu(false, this.offensiveHackingPrograms, this.OffensiveProgramMenu, false);
		this.OffensiveProgramMenuToggleHourglass.Visible = true;
		this.OffensiveProgramMenuToggleFireball.Visible = true;
		this.DefensiveProgramMenuToggleHourglass.Visible = true;
		this.DefensiveProgramMenuToggleFireball.Visible = true;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		// A switch to the scan cursor turns the active mode off; since the cursor is already the
		// scan cursor, OnToggleMode does not change it again.
		if (e.CurrentCursor is ScanGalaxyCursor && this.ActiveMode != ScanViewWindowHackingDashboard.HackingMode.None)
		{
			this.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.None);
		}
	}
}
