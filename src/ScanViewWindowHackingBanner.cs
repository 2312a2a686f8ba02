/*
 * Shows an empire's hacking state in the scan view: a processing power gauge with one cell per
 * consumer of processing power, and lists of regular and trace hacking operations. Bind attaches
 * the section to an empire, hooks the treasury's resource events and fetches the hacking service.
 * Refresh then rebuilds the gauge and both operation lists, and resizes the section to fit its
 * content. Processing power changes, operation visibility changes, order tickets and program
 * highlighting all lead back to Refresh. When the running total of allocations passes the maximum,
 * the providers past the cap are collected for a warning and for a contextual prompt that is kept
 * in step with each gauge refresh.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public class ScanViewWindowHackingBanner : ScanViewWindowSection
{
	/// <summary>
	/// Name of the contextual prompt element that lists overcapping providers; it is also used to
	/// tell whether the open prompt window belongs to this banner.
	/// </summary>
	public static readonly StaticString OvercappingAllocationProvidersPromptName = new StaticString("OvercappingAllocationProviders");

	public AgeTransform ContentTable;

	[Header("Processing Power")]
	public AgeTransform ProcessingPowerGroup;
	public AgeTooltip ProcessingPowerTooltip;
	public AgePrimitiveImage ProcessingPowerIcon;
	public AgePrimitiveLabel ProcessingPowerTitle;
	public Transform AllocatedProcessingPowerCellPrefab;
	public AgeTransform AllocatedProcessingPowerCellTable;
	public AgeTransform ProcessingPowerOvercapWarning;

	[Header("Hacking Operations")]
	public AgeTransform HackingOperationsGroup;
	public AgePrimitiveLabel HackingOperationsLabel;
	public Transform HackingOperationLinePrefab;
	public AgeTransform HackingOperationLinesTable;

	[Header("Trace Operations")]
	public AgeTransform TraceOperationsGroup;
	public AgeTransform TraceOperationLinesTable;

	/// <summary>
	/// Wraps the maximum processing power property for the gauge tooltip and icon; created in Bind
	/// and dropped in Unbind.
	/// </summary>
	private GuiSimulationProperty guiSimPropertyProcessingPower;

	/// <summary>
	/// Regular (non-trace) operations of the empire, rebuilt on every RefreshHackingOperations.
	/// </summary>
	private List<HackingOperation> hackingOperations = new List<HackingOperation>();

	/// <summary>
	/// Trace operations, kept apart so they go to their own group, which is hidden when this list
	/// is empty.
	/// </summary>
	private List<HackingOperation> traceOperations = new List<HackingOperation>();

	/// <summary>
	/// Operations reported as added since binding; each is removed the first time its line is
	/// refreshed, so the first-level refresh flag is passed once per operation.
	/// </summary>
	private List<HackingOperation> newlyCreatedHackingOperations = new List<HackingOperation>();

	private DepartmentOfTheTreasury privateInspectedDepartmentOfTheTreasury;

	private IHackingService hackingService;

	private IHackingOperationRendererService privateHackingOperationRendererService;

	/// <summary>
	/// Processing power figures read in RefreshProcessingPower and reused by
	/// RefreshAllocatedProcessingPowerCell, so cells must be refreshed after these are set.
	/// </summary>
	private float processingPowerStock;

	private float processingPowerMinValue;

	private float processingPowerMaxValue;

	private float processingPowerAllocatedStock;

	/// <summary>
	/// Providers whose allocation pushes the running total above the maximum; feeds the overcap
	/// warning and the prompt window.
	/// </summary>
	private List<IProcessingPowerAllocationProvider> overcappingAllocationProviders = new List<IProcessingPowerAllocationProvider>();

	public DepartmentOfTheTreasury InspectedDepartmentOfTheTreasury
	{
		get
		{
			return this.privateInspectedDepartmentOfTheTreasury;
		}
		// Detaches the handler from the previous treasury before attaching to the new one, so the
		// section never listens to two treasuries or twice to the same one; assigning null only
		// detaches.
		set
		{
			if (this.privateInspectedDepartmentOfTheTreasury != null)
			{
				this.privateInspectedDepartmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.InspectedDepartmentOfTheTreasury_ResourcePropertyChange);
			}
			this.privateInspectedDepartmentOfTheTreasury = value;
			if (this.privateInspectedDepartmentOfTheTreasury != null)
			{
				this.privateInspectedDepartmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.InspectedDepartmentOfTheTreasury_ResourcePropertyChange);
			}
		}
	}

	/// <summary>
	/// False when hidden; otherwise looks up the current overlay layer's name in the
	/// LabelMetaModifier's layer list and reports whether that layer's target alpha is above zero.
	/// </summary>
	public bool CanBeDisplayed
	{
		get
		{
			if (!base.AgeTransform.Visible)
			{
				return false;
			}
			LabelMetaModifier component = base.GetComponent<LabelMetaModifier>();
			Gui.AssertNotNull(this.ScanOverlayWindow.CurrentLayerDescriptor);
			int index = component.LayerDescriptorNames.IndexOf(this.ScanOverlayWindow.CurrentLayerDescriptor.ToString());
			bool result = component.TargetAlphas[index] > 0f;
			return result;
		}
	}

	private ScanOverlayWindow ScanOverlayWindow
	{
		get;
		set;
	}

	private GuiHackingProgram HighlightedGuiProgram
	{
		get;
		set;
	}

	private IHackingOperationRendererService HackingOperationRendererService
	{
		get
		{
			return this.privateHackingOperationRendererService;
		}
		// Same swap pattern as the treasury: unsubscribe from the old service first, so visibility
		// changes never trigger Refresh twice.
		set
		{
			if (this.privateHackingOperationRendererService != null)
			{
				this.privateHackingOperationRendererService.OperationVisibilityChanged -= new EventHandler(this.HackingOperationRendererService_OperationVisibilityChanged);
			}
			this.privateHackingOperationRendererService = value;
			if (this.privateHackingOperationRendererService != null)
			{
				this.privateHackingOperationRendererService.OperationVisibilityChanged += new EventHandler(this.HackingOperationRendererService_OperationVisibilityChanged);
			}
		}
	}

	/// <summary>
	/// Simulates hover on every cell whose program matches the given program's GUID; cells without
	/// a GuiProgram, such as those for beacons and backdoors, are skipped.
	/// </summary>
	public void HighlightCell(HackingProgram program, bool state)
	{
		List<AllocatedProcessingPowerCell> children = this.AllocatedProcessingPowerCellTable.GetChildren<AllocatedProcessingPowerCell>(true);
		foreach (AllocatedProcessingPowerCell processingPowerCell in children)
		{
			if (processingPowerCell.GuiProgram != null && program.GUID == processingPowerCell.GuiProgram.Program.GUID)
			{
				processingPowerCell.Button.SimulateHover(state);
			}
		}
	}

	public override void Load(GuiWindow client)
	{
		base.Load(client);
		// The cast yields null when the client is not a ScanOverlayWindow.
		this.ScanOverlayWindow = (client as ScanOverlayWindow);
	}

	public override void Unload()
	{
		this.ScanOverlayWindow = null;
		base.Unload();
	}

	public override void Bind(Empire empire)
	{
		// Pending new-operation flags from a previous empire are discarded before rebinding.
		this.newlyCreatedHackingOperations.Clear();
		base.Bind(empire);
		// Setting the property subscribes to this empire's treasury events.
		this.InspectedDepartmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.hackingService = Services.GetService<IHackingService>();
		this.guiSimPropertyProcessingPower = new GuiSimulationProperty(SimulationProperties.Empire.MaximumEmpireProcessingPowerStock);
		this.ProcessingPowerTooltip.Class = "SimulationPropertyWithSimple";
		this.ProcessingPowerTooltip.Target = this.guiSimPropertyProcessingPower;
		this.ProcessingPowerTooltip.Context = base.Empire.SimulationObject;
		this.ProcessingPowerIcon.Image = this.guiSimPropertyProcessingPower.GetImage(Gui.ImageSize.Small);
		this.ProcessingPowerIcon.TintColor = this.guiSimPropertyProcessingPower.Color;
	}

	public override void Unbind()
	{
		// Clearing the treasury property unsubscribes its handler before the base unbind.
		this.hackingService = null;
		this.InspectedDepartmentOfTheTreasury = null;
		this.guiSimPropertyProcessingPower = null;
		this.newlyCreatedHackingOperations.Clear();
		base.Unbind();
	}

	public void OnGameCreated()
	{
		// The renderer service is attached per game, not per bind, so its visibility events keep
		// arriving across rebinds until the game is released.
		this.HackingOperationRendererService = Services.GetService<IHackingOperationRendererService>();
	}

	public void OnGameReleasing()
	{
		this.HackingOperationRendererService = null;
	}

	public override void OnShow(bool instant)
	{
		base.OnShow(instant);
		// Every show starts with no highlighted program, so an earlier highlight is not drawn into
		// the gauge.
		this.HighlightedGuiProgram = null;
		this.Refresh();
	}

	public override void Refresh()
	{
		base.Refresh();
		// Without a bound empire nothing can be read; the assert reports it and the refresh stops.
		if (base.Empire == null)
		{
			Gui.AssertNotNull(base.Empire);
			return;
		}
		this.RefreshProcessingPower();
		this.RefreshHackingOperations();
		// Children are arranged after both parts are rebuilt, and the section takes the table's
		// height, so it grows or shrinks with the number of cells and lines.
		this.ContentTable.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentTable.Height;
	}

	public void HighlightProgram(GuiHackingProgram guiHackingProgram)
	{
		// The highlighted program is appended as an extra gauge cell on this refresh; null removes
		// it.
		this.HighlightedGuiProgram = guiHackingProgram;
		this.Refresh();
	}

	public void OnHackingOperationsCollectionChanged(CollectionChangeEventArgs e)
	{
		// Only additions of HackingOperation are recorded; removals and other elements are
		// ignored.
		if (e.Action == CollectionChangeAction.Add && e.Element is HackingOperation)
		{
			this.newlyCreatedHackingOperations.Add((HackingOperation)e.Element);
		}
	}

	private void RefreshProcessingPower()
	{
		this.processingPowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireProcessingPowerStock);
		this.processingPowerMinValue = base.Empire.GetPropertyValue(SimulationProperties.Empire.MinimumEmpireProcessingPowerStock);
		this.processingPowerMaxValue = base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireProcessingPowerStock);
		// Allocated power is the maximum minus the floor minus the unspent stock; for example, max
		// 20, min 2 and stock 5 give 13 allocated, shown against 20.
		this.processingPowerAllocatedStock = this.processingPowerMaxValue - this.processingPowerMinValue - this.processingPowerStock;
		// The allocated amount turns red when it exceeds the maximum; it is rounded up to one
		// decimal, and the maximum to none.
		this.ProcessingPowerTitle.Text = Gui.Localize("%ProcessingPowerGaugeTitle", new object[]
		{
			Gui.ColorizeText(Gui.FormatAmount(this.processingPowerAllocatedStock, true, Gui.Rounding.Ceil, false, 1), Gui.GetColor((this.processingPowerAllocatedStock > this.processingPowerMaxValue) ? Gui.Colors.NegativeRed : Gui.Colors.LabelVariable, false)),
			Gui.HighlightText(Gui.FormatAmount(this.processingPowerMaxValue, true, Gui.Rounding.Ceil, false, 0))
		});
		// The tooltip content holds only the over-allocation warning; otherwise it is emptied.
		if (this.processingPowerAllocatedStock > this.processingPowerMaxValue)
		{
			this.ProcessingPowerTooltip.Content = Gui.ColorizeText(Gui.Localize("%ProcessingPowerOverAllocationFailureDescription"), "#E73C3C#");
		}
		else
		{
			this.ProcessingPowerTooltip.Content = string.Empty;
		}
		// Order matters: beacons, backdoors, allocated programs, unallocated programs, then the
		// highlighted program. The overcap scan below sums in this order, so later entries are the
		// ones flagged.
		List<IProcessingPowerAllocationProvider> allocationProviders = new List<IProcessingPowerAllocationProvider>();
		ReadOnlyCollection<HackingBeacon> empireHackingBeacons = this.hackingService.GetEmpireHackingBeacons(base.Empire);
		foreach (HackingBeacon hackingBeacon in empireHackingBeacons)
		{
			allocationProviders.Add(new GuiHackingBeacon(hackingBeacon));
		}
		IEnumerable<HackingOperationBackdoor> empireBackdoors = this.hackingService.GetEmpireBackdoors(base.Empire);
		foreach (HackingOperationBackdoor backdoor in empireBackdoors)
		{
			allocationProviders.Add(new GuiHackingOperationBackdoor(backdoor));
		}
		ReadOnlyCollection<HackingProgram> empireHackingPrograms = this.hackingService.GetEmpireHackingPrograms(base.Empire);
		for (int i = 0; i < empireHackingPrograms.Count; i++)
		{
			if (empireHackingPrograms[i].IsAllocated)
			{
				allocationProviders.Add(new GuiHackingProgram(empireHackingPrograms[i]));
			}
		}
		for (int j = 0; j < empireHackingPrograms.Count; j++)
		{
			if (!empireHackingPrograms[j].IsAllocated)
			{
				allocationProviders.Add(new GuiHackingProgram(empireHackingPrograms[j]));
			}
		}
		if (this.HighlightedGuiProgram != null)
		{
			allocationProviders.Add(this.HighlightedGuiProgram);
		}
		// Reserving makes enough table children for the list before each one is filled by
		// RefreshAllocatedProcessingPowerCell.
		this.AllocatedProcessingPowerCellTable.ReserveChildren(allocationProviders.Count, this.AllocatedProcessingPowerCellPrefab, "AllocatedPowerCell");
		this.AllocatedProcessingPowerCellTable.RefreshChildrenIList(allocationProviders, new AgeTransform.RefreshTableItem<IProcessingPowerAllocationProvider>(this.RefreshAllocatedProcessingPowerCell));
		this.AllocatedProcessingPowerCellTable.ArrangeChildren(false);
		// Sets the background texture of each visible cell after the table refresh.
		for (int k = this.AllocatedProcessingPowerCellTable.Children.Count - 1; k >= 0; k--)
		{
			AllocatedProcessingPowerCell component = this.AllocatedProcessingPowerCellTable.Children[k].GetComponent<AllocatedProcessingPowerCell>();
			if (!(component == null) && component.AgeTransform.Visible)
			{
				component.Background.Image = AgeManager.Instance.FindDynamicTexture("SolidColorWhiteE", false, false);
			}
		}
		// Running sum over the ordered providers: with max 10 and allocations 4, 4, 3 and 2, the
		// totals are 4, 8, 11 and 13, so the last two providers are overcapping.
		float runningAllocation = 0f;
		this.overcappingAllocationProviders.Clear();
		for (int l = 0; l < allocationProviders.Count; l++)
		{
			IProcessingPowerAllocationProvider allocationProvider = allocationProviders[l];
			runningAllocation += allocationProvider.ProcessingPowerAllocation;
			if (runningAllocation > this.processingPowerMaxValue)
			{
				this.overcappingAllocationProviders.Add(allocationProvider);
			}
		}
		// The warning shows only when at least one provider overcaps.
		this.ProcessingPowerOvercapWarning.Visible = (this.overcappingAllocationProviders.Count > 0);
		if (this.ProcessingPowerOvercapWarning.Visible)
		{
			this.ProcessingPowerOvercapWarning.AgeTooltip.Content = Gui.Localize("%ProcessingPowerOvercapWarningDescription") + "\n" + Gui.Localize("%ProcessingPowerOvercapWarningClickDescription");
		}
		// If the overcap prompt is already open, it is closed when nothing overcaps any more, or
		// rebound with the new list otherwise.
		ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
		if (window.Shown && window.PromptGuiElement.Name == ScanViewWindowHackingBanner.OvercappingAllocationProvidersPromptName)
		{
			if (this.overcappingAllocationProviders.Count == 0)
			{
				window.OnCloseCb();
				return;
			}
			this.OnClickOvercapCb(null);
		}
	}

	private void RefreshAllocatedProcessingPowerCell(AgeTransform tableItem, IProcessingPowerAllocationProvider provider, int index)
	{
		AllocatedProcessingPowerCell component = tableItem.GetComponent<AllocatedProcessingPowerCell>();
		if (component != null)
		{
			// Cells are scaled against the larger of allocated and maximum power, so an
			// over-allocated gauge still fits: allocated 13 and max 10 give 13.
			float minSqrMax = Mathf.Max(this.processingPowerAllocatedStock, this.processingPowerMaxValue);
			component.Refresh(provider, minSqrMax, this.AllocatedProcessingPowerCellTable);
		}
	}

	private void RefreshHackingOperations()
	{
		this.hackingOperations.Clear();
		this.traceOperations.Clear();
		// Operations are split by IsTraceOperation; both lists reuse the same line prefab and line
		// refresher.
		foreach (HackingOperation empireOperation in this.hackingService.GetEmpireHackingOperations(base.Empire))
		{
			if (empireOperation.IsTraceOperation)
			{
				this.traceOperations.Add(empireOperation);
			}
			else
			{
				this.hackingOperations.Add(empireOperation);
			}
		}
		this.HackingOperationLinesTable.ReserveChildren(this.hackingOperations.Count, this.HackingOperationLinePrefab, "HackingOperationLine");
		this.HackingOperationLinesTable.RefreshChildrenIList(this.hackingOperations, new AgeTransform.RefreshTableItem<HackingOperation>(this.RefreshHackingOperationLine));
		this.HackingOperationLinesTable.ArrangeChildren(false);
		this.HackingOperationsGroup.ArrangeChildren(false);
		// The count label shows regular operations only, against the empire's maximum truncated to
		// int.
		int maximumOperationsCount = (int)base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
		this.HackingOperationsLabel.Text = Gui.Localize("%HackingOperationsCountTitle", new object[]
		{
			Gui.HighlightText(this.hackingOperations.Count.ToString()),
			Gui.HighlightText(maximumOperationsCount.ToString())
		});
		// The trace group is shown and rebuilt only when there are trace operations; otherwise it
		// is hidden and its table is left untouched.
		if (this.traceOperations.Count > 0)
		{
			this.TraceOperationsGroup.Visible = true;
			this.TraceOperationLinesTable.ReserveChildren(this.traceOperations.Count, this.HackingOperationLinePrefab, "TraceOperationLine");
			this.TraceOperationLinesTable.RefreshChildrenIList(this.traceOperations, new AgeTransform.RefreshTableItem<HackingOperation>(this.RefreshHackingOperationLine));
			this.TraceOperationLinesTable.ArrangeChildren(false);
			this.TraceOperationsGroup.ArrangeChildren(false);
			return;
		}
		this.TraceOperationsGroup.Visible = false;
	}

	private void RefreshHackingOperationLine(AgeTransform tableItem, HackingOperation hackingOperation, int index)
	{
		HackingOperationLine component = tableItem.GetComponent<HackingOperationLine>();
		if (!(component == null) && hackingOperation != null)
		{
			bool refreshFirstLevel = false;
			// A newly created operation gets a first-level refresh once; removing it here means
			// later refreshes pass false.
			if (this.newlyCreatedHackingOperations.Contains(hackingOperation))
			{
				refreshFirstLevel = true;
				this.newlyCreatedHackingOperations.Remove(hackingOperation);
			}
			// The line gets this section's game object as its client.
			component.Client = base.gameObject;
			component.Refresh(hackingOperation, refreshFirstLevel);
		}
	}

	private void OnClickProcessingPowerCb(GameObject obj = null)
	{
		// Works only in god mode. Shift lowers the base stock by 10, otherwise it is raised by 10;
		// for example, base 30 with Shift held posts 20. The change is sent as an order, and the
		// ticket callback refreshes the banner.
		if (!GodGalaxyCursor.IsGuiInGodMode())
		{
			return;
		}
		int stepSign = Input.GetKey(KeyCode.LeftShift) ? -1 : 1;
		float newProcessingPowerStock = base.Empire.SimulationObject.GetPropertyBaseValue(SimulationProperties.Empire.EmpireProcessingPowerStock) + (float)(stepSign * 10);
		OrderSetSimulationProperty orderSetSimulationProperty = new OrderSetSimulationProperty();
		orderSetSimulationProperty.Add(Gui.PlayerEmpire.GUID, SimulationProperties.Empire.EmpireProcessingPowerStock, newProcessingPowerStock);
		Gui.GetActivePlayerController().PostOrder(orderSetSimulationProperty, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
	}

	private void InspectedDepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Only changes to the processing power stock refresh the banner, and only while it is
		// visible; other resources are ignored.
		if (base.AgeTransform.Visible && e.ResourcePropertyName == SimulationProperties.Empire.EmpireProcessingPowerStock)
		{
			this.Refresh();
		}
	}

	private void HackingOperationRendererService_OperationVisibilityChanged(object sender, EventArgs e)
	{
		// Hidden banners skip the refresh; OnShow refreshes in any case.
		if (base.AgeTransform.Visible)
		{
			this.Refresh();
		}
	}

	private void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		// Refreshes once the god-mode order's ticket is raised.
		this.Refresh();
	}

	private void OnClickOvercapCb(GameObject obj = null)
	{
		// Opens the prompt anchored under the warning with the current overcapping providers, then
		// releases the warning's tooltip data; with no overcapping providers it does nothing.
		if (this.overcappingAllocationProviders.Count == 0)
		{
			return;
		}
		ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
		window.Bind(base.gameObject, Gui.GetGuiElement<ContextualPromptGuiElement>(ScanViewWindowHackingBanner.OvercappingAllocationProvidersPromptName), this.ProcessingPowerOvercapWarning.GetGlobalPosition(), AgeTooltipAnchorMode.BottomMiddle, false, this.overcappingAllocationProviders);
		Gui.GuiService.ShowWindow<ContextualPromptWindow>(false);
		this.ProcessingPowerOvercapWarning.AgeTooltip.ReleaseData();
	}

	private void OnClosePromptWindow()
	{
		// Only the gauge part is rebuilt, not the operation lists.
		this.RefreshProcessingPower();
	}
}
