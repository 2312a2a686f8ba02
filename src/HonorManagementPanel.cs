/*
 * Shows an empire's honor stock and net change, a gauge with one segment per threshold of the
 * current threshold set, and an action button on segments that have an honor action. Bind picks up
 * the empire's treasury, labour and development agencies, and their setters move the event
 * subscriptions. The handlers set Dirty so that the next Refresh redraws; all except the labour
 * one do this only while the panel is shown. OnBeginShow rebuilds the map from threshold name to
 * honor action. Load must run before showing, because it creates the simulation property that
 * Refresh uses for colour and tooltip.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Gui;

public class HonorManagementPanel : GuiPanel
{
	public AgeTooltip HonorTooltip;

	public AgePrimitiveImage HonorStateIcon;

	public AgeModifierSet HonorIconModifierSet;

	public float HonorIconAnimationValue = 6f;

	public GuiValueField HonorValueField;

	public Transform HonorGaugeSegmentPrefab;

	public AgeTransform HonorGaugeSegmentsTable;

	public AgeTransform HonorActionTooltipAnchor;

	private DepartmentOfTheTreasury privateInspectedDepartmentOfTheTreasury;

	private DepartmentOfDevelopment privateInspectedDepartmentOfDevelopment;

	private DepartmentOfLabour departmentOfLabour;

	private ICursorService cursorService;

	private GuiSimulationProperty guiSimPropertyNetEmpireHonor;

	/// <summary>
	/// Keyed by threshold name; if two definitions share a threshold name, the later one wins.
	/// </summary>
	private Dictionary<StaticString, GuiHonorAction> guiHonorActions = new Dictionary<StaticString, GuiHonorAction>();

	public Empire InspectedEmpire { get; private set; }

	public DepartmentOfTheTreasury InspectedDepartmentOfTheTreasury
	{
		get
		{
			return privateInspectedDepartmentOfTheTreasury;
		}
		set
		{
			// Detaches all three handlers from the old treasury and attaches them to the new one,
			// so assigning null only detaches.
			if (privateInspectedDepartmentOfTheTreasury != null)
			{
				privateInspectedDepartmentOfTheTreasury.ResourcePropertyChange -= InspectedDepartmentOfTheTreasury_ResourcePropertyChange;
				privateInspectedDepartmentOfTheTreasury.HonorThresholdChanged -= InspectedDepartmentOfTheTreasury_HonorThresholdChanged;
				privateInspectedDepartmentOfTheTreasury.HonorThresholdSetChanged -= InspectedDepartmentOfTheTreasury_HonorThresholdSetChanged;
			}
			privateInspectedDepartmentOfTheTreasury = value;
			if (privateInspectedDepartmentOfTheTreasury != null)
			{
				privateInspectedDepartmentOfTheTreasury.ResourcePropertyChange += InspectedDepartmentOfTheTreasury_ResourcePropertyChange;
				privateInspectedDepartmentOfTheTreasury.HonorThresholdChanged += InspectedDepartmentOfTheTreasury_HonorThresholdChanged;
				privateInspectedDepartmentOfTheTreasury.HonorThresholdSetChanged += InspectedDepartmentOfTheTreasury_HonorThresholdSetChanged;
			}
		}
	}

	public DepartmentOfLabour InspectedDepartmentOfLabour
	{
		get
		{
			return departmentOfLabour;
		}
		set
		{
			if (departmentOfLabour != null)
			{
				departmentOfLabour.EntityActionsChanged -= DepartmentOfLabour_EntityActionsChanged;
			}
			departmentOfLabour = value;
			if (departmentOfLabour != null)
			{
				departmentOfLabour.EntityActionsChanged += DepartmentOfLabour_EntityActionsChanged;
			}
		}
	}

	public DepartmentOfDevelopment InspectedDepartmentOfDevelopment
	{
		get
		{
			return privateInspectedDepartmentOfDevelopment;
		}
		set
		{
			if (privateInspectedDepartmentOfDevelopment != null)
			{
				privateInspectedDepartmentOfDevelopment.OnTemporaryEffectCollectionChanged -= InspectedDepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
			}
			privateInspectedDepartmentOfDevelopment = value;
			if (privateInspectedDepartmentOfDevelopment != null)
			{
				privateInspectedDepartmentOfDevelopment.OnTemporaryEffectCollectionChanged += InspectedDepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Captured at Bind. The set-changed handler only sets Dirty, so the gauge keeps this set until
	/// Bind runs again.
	/// </summary>
	private HonorThresholdSetDefinition CurrentHonorThresholdSetDefinition { get; set; }

	public void Bind(Empire inspectedEmpire)
	{
		InspectedEmpire = inspectedEmpire;
		// Needs a non-null empire whose treasury exists, because its threshold set is read
		// straight away.
		InspectedDepartmentOfTheTreasury = InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		InspectedDepartmentOfLabour = InspectedEmpire.GetAgency<DepartmentOfLabour>();
		InspectedDepartmentOfDevelopment = InspectedEmpire.GetAgency<DepartmentOfDevelopment>();
		CurrentHonorThresholdSetDefinition = InspectedDepartmentOfTheTreasury.CurrentHonorThresholdSet;
	}

	public void Unbind()
	{
		CurrentHonorThresholdSetDefinition = null;
		InspectedDepartmentOfDevelopment = null;
		InspectedDepartmentOfLabour = null;
		InspectedDepartmentOfTheTreasury = null;
		InspectedEmpire = null;
		// Clearing Dirty keeps Refresh, which dereferences the now-null agencies, from running
		// after unbinding.
		base.Dirty = false;
	}

	public override void Load()
	{
		base.Load();
		// Net honor, paired with the honor stock, supplies the icon colour and tooltip and is
		// passed to every gauge segment.
		guiSimPropertyNetEmpireHonor = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireHonor);
		guiSimPropertyNetEmpireHonor.StockProperty = SimulationProperties.Empire.EmpireHonorStock;
		cursorService = Services.GetService<ICursorService>();
	}

	public override void Unload()
	{
		cursorService = null;
		base.Dirty = false;
		guiSimPropertyNetEmpireHonor = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Without a player empire the panel hides at once and builds nothing.
		if (Gui.PlayerEmpire == null)
		{
			Hide(true);
			return;
		}
		guiHonorActions.Clear();
		IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
		Gui.AssertNotNull(database);
		DepartmentOfTheTreasury agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
		Gui.AssertNotNull(agency);
		HonorThresholdSetDefinition currentHonorThresholdSet = agency.CurrentHonorThresholdSet;
		Gui.AssertNotNull(currentHonorThresholdSet);
		foreach (EntityActionDefinition actionDefinition in database)
		{
			// Only honor action definitions are kept, each wrapped with an empty description.
			if (actionDefinition is HonorActionDefinition honorActionDefinition)
			{
				guiHonorActions[honorActionDefinition.HonorThresholdName] = new GuiHonorAction(honorActionDefinition, string.Empty);
			}
		}
		HonorIconModifierSet.ResetModifiers(true, true);
		// Marks the panel dirty so that it refreshes with the rebuilt action map.
		base.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		guiHonorActions.Clear();
		base.Dirty = false;
	}

	protected override void Refresh()
	{
		base.Refresh();
		HonorThresholdDefinition currentHonorThreshold = InspectedDepartmentOfTheTreasury.CurrentHonorThreshold;
		Gui.AssertNotNull(currentHonorThreshold);
		HonorStateIcon.TintColor = guiSimPropertyNetEmpireHonor.Color;
		float empireHonorStock = InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireHonorStock);
		float netEmpireHonor = InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireHonor);
		HonorValueField.SetValueAndDelta(empireHonorStock, netEmpireHonor);
		// One child per threshold; five thresholds give five segments, which are then laid out.
		HonorGaugeSegmentsTable.ReserveChildren(CurrentHonorThresholdSetDefinition.HonorThresholdDefinitions.Length, HonorGaugeSegmentPrefab, "HonorGaugeSegment");
		HonorGaugeSegmentsTable.RefreshChildrenArray(CurrentHonorThresholdSetDefinition.HonorThresholdDefinitions, RefreshHonorGaugeSegment);
		HonorGaugeSegmentsTable.ArrangeChildren(false);
		HonorTooltip.Class = guiSimPropertyNetEmpireHonor.TooltipClass;
		HonorTooltip.Target = guiSimPropertyNetEmpireHonor;
		HonorTooltip.Context = InspectedEmpire.SimulationObject;
	}

	private void RefreshHonorGaugeSegment(AgeTransform tableItem, HonorThresholdDefinition honorThresholdDefinition, int index)
	{
		HonorGaugeSegment component = tableItem.GetComponent<HonorGaugeSegment>();
		if (component != null)
		{
			// Each segment is given the table width minus 4 scaled pixels.
			component.Refresh(honorThresholdDefinition, InspectedEmpire, HonorGaugeSegmentsTable.Width - 4f * AgeUtils.CurrentUpscaleFactor(), guiSimPropertyNetEmpireHonor);
			if (guiHonorActions.ContainsKey(honorThresholdDefinition.Name))
			{
				component.RefreshHonorAction(guiHonorActions[honorThresholdDefinition.Name], InspectedEmpire, base.gameObject);
			}
			// The margin is half the action button width minus 2 scaled pixels, so a 40-pixel
			// button at upscale 1 gives 18. Only inner edges get it; the first segment has no left
			// margin and the last has no right margin.
			float segmentMargin = component.ActionButton.AgeTransform.Width * 0.5f - 2f * AgeUtils.CurrentUpscaleFactor();
			component.GaugeGroup.PixelMarginLeft = ((index > 0) ? segmentMargin : 0f);
			component.GaugeGroup.PixelMarginRight = ((index < CurrentHonorThresholdSetDefinition.HonorThresholdDefinitions.Length - 1) ? segmentMargin : 0f);
			component.ActionTooltip.Anchor = HonorActionTooltipAnchor;
		}
	}

	/// <summary>
	/// An honor action that is already running gets a cancel order. Otherwise clicking toggles the
	/// cursor: if the honor action cursor already holds this action, it returns to the galaxy
	/// cursor, and if not, it switches to an honor action cursor for this action.
	/// </summary>
	private void OnClickHonorAction(GuiHonorAction guiHonorAction)
	{
		Gui.AssertNotNull(guiHonorAction);
		// This looks up the labour agency from the empire rather than using
		// InspectedDepartmentOfLabour.
		DepartmentOfLabour agency = InspectedEmpire.GetAgency<DepartmentOfLabour>();
		Gui.AssertNotNull(agency);
		EntityAction entityActionByDefinition = agency.GetEntityActionByDefinition(guiHonorAction.EntityActionDefinition);
		if (entityActionByDefinition != null)
		{
			OrderCancelEntityAction order = new OrderCancelEntityAction(InspectedEmpire.Index, entityActionByDefinition.Id, false);
			InspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}
		else
		{
			HonorActionCursor honorActionCursor = cursorService.CurrentCursor as HonorActionCursor;
			if (honorActionCursor != null && honorActionCursor.GuiHonorAction.Name == guiHonorAction.Name)
			{
				cursorService.ChangeCursor(typeof(GalaxyCursor), new object[] { cursorService.CurrentCursor });
			}
			else
			{
				cursorService.ChangeCursor(typeof(HonorActionCursor), new object[] { guiHonorAction });
			}
		}
	}

	/// <summary>
	/// Works only in god mode. A click adds 5 honor, and holding left Control removes 5.
	/// </summary>
	private void OnClickHonorCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			float amount = (Input.GetKey(KeyCode.LeftControl) ? (-1f) : 1f) * 5f;
			Order order = new OrderTransferResource(InspectedEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireHonor, amount);
			InspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	private void InspectedDepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (base.Shown)
		{
			// Only stock changes animate. The icon's top-margin target is HonorIconAnimationValue
			// scaled and negated for gains (zero counts as a gain), so the default 6 at upscale 1
			// gives -6 on a gain and +6 on a loss.
			if (e.ResourcePropertyName == DepartmentOfTheTreasury.Resources.EmpireHonorStock)
			{
				base.Dirty = true;
				if (HonorIconModifierSet.TryGetModifierItem("AgeTransform", "PixelMarginTop", out var modifier))
				{
					modifier.SetValue(1, HonorIconAnimationValue * AgeUtils.CurrentUpscaleFactor() * ((!(e.Amount >= 0f)) ? 1f : (-1f)));
				}
				HonorIconModifierSet.StartModifiers(true);
			}
			// In god mode, any resource change while the panel is shown also forces an empire
			// refresh.
			if (GodGalaxyCursor.IsGuiInGodMode())
			{
				InspectedEmpire.Refresh(false);
			}
		}
	}

	private void InspectedDepartmentOfTheTreasury_HonorThresholdChanged(object sender, System.EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}

	private void InspectedDepartmentOfTheTreasury_HonorThresholdSetChanged(object sender, System.EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}

	/// <summary>
	/// Unlike the other handlers, this sets Dirty even while the panel is hidden.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void InspectedDepartmentOfDevelopment_OnTemporaryEffectCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}
}
