/*
 * Fills a star-system defense tooltip panel from an ISystemDefenseProvider target. It shows a
 * ratio line with stock and maximum, an optional per-turn net line, and a table with one row per
 * troop type the owning empire has unlocked. A Citadel context switches every value to the citadel
 * variants of the same figures. The provider is kept in a field during Bind so that the
 * RefreshTroopLine table callback can read troop counts, and the field is cleared once the layout
 * is rebuilt.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class PanelFeatureSystemDefenseDetailed : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		this.defenseProvider = (this.target as ISystemDefenseProvider);
		if (this.defenseProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a GuiStarSystem.", new object[]
			{
				this.target
			});
			return;
		}
		// A provider with no colonized system hides the panel without reporting a failure, unlike
		// a null or wrongly typed target.
		if (this.defenseProvider.ColonizedStarSystem == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (context is Citadel)
		{
			this.DefenseRatio.Text = string.Format("{0} ({1}/{2} [citadelDefense])", new object[]
			{
				this.defenseProvider.CitadelDefenseRatio.ToString(0, true, false),
				Gui.FormatAmount(this.defenseProvider.CitadelDefenseStock, true, true, false),
				Gui.FormatAmount(this.defenseProvider.CitadelDefenseMax, true, true, false)
			});
			float citadelDefenseNet = this.defenseProvider.CitadelDefenseNet;
			// A net change of exactly zero hides the net line. Any other value is colored by its
			// sign: -2.5 gets the negative growth color and 2.5 the positive one.
			if (citadelDefenseNet != 0f)
			{
				this.NetGroup.Visible = true;
				this.DefenseNet.TintColor = ((citadelDefenseNet <= 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
				this.DefenseNet.Text = string.Format("{0} [blue-gray][citadelDefense]/[turn]", new object[]
				{
					citadelDefenseNet.ToString(1, false, true)
				});
			}
			else
			{
				this.NetGroup.Visible = false;
			}
		}
		else
		{
			this.DefenseRatio.Text = string.Format("{0} ({1}/{2} [systemDefense])", new object[]
			{
				this.defenseProvider.DefenseRatio.ToString(0, true, false),
				Gui.FormatAmount(this.defenseProvider.DefenseStock, true, true, false),
				Gui.FormatAmount(this.defenseProvider.DefenseMax, true, true, false)
			});
			float defenseNet = this.defenseProvider.DefenseNet;
			if (defenseNet != 0f)
			{
				this.NetGroup.Visible = true;
				this.DefenseNet.TintColor = ((defenseNet <= 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
				this.DefenseNet.Text = string.Format("{0} [blue-gray][systemDefense]/[turn]", new object[]
				{
					defenseNet.ToString(1, false, true)
				});
			}
			else
			{
				this.NetGroup.Visible = false;
			}
		}
		// The list field is reused across binds, so it is emptied before being refilled with the
		// unlocked troop types of the system owner's empire.
		this.troopsTypes.Clear();
		DepartmentOfDefense agency = this.defenseProvider.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		// Troop types are found by casting each index from 0 up to TroopTypeCount to the enum, so
		// table rows follow the enum order.
		for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
		{
			GroundBattleTroopType groundBattleTroopType = (GroundBattleTroopType)i;
			if (agency.HasUnlockedTroopType(groundBattleTroopType, null))
			{
				this.troopsTypes.Add(groundBattleTroopType);
			}
		}
		// With no unlocked troop type, the breakdown group is hidden and the table is left
		// untouched.
		if (this.troopsTypes.Count > 0)
		{
			this.TroopsBreakdownGroup.Visible = true;
			this.TroopsBreakdownTable.ReserveChildren(this.troopsTypes.Count, this.TroopsLinePrefab, "Troop");
			this.TroopsBreakdownTable.RefreshChildrenIList<GroundBattleTroopType>(this.troopsTypes, new AgeTransform.RefreshTableItem<GroundBattleTroopType>(this.RefreshTroopLine));
			this.TroopsBreakdownTable.ArrangeChildren(false);
			this.TroopsBreakdownGroup.FitToLastVisibleChildVertically();
		}
		else
		{
			this.TroopsBreakdownGroup.Visible = false;
		}
		base.AgeTransform.ArrangeChildren(false);
		// RefreshTroopLine reads this field, so it must only run while Bind is still executing.
		// Clearing it here drops the provider reference between binds.
		this.defenseProvider = null;
	}

	private void RefreshTroopLine(AgeTransform tableItem, GroundBattleTroopType type, int index)
	{
		// Table row callback. It takes the garrison count or the citadel count for the type,
		// depending on whether the bound context is a Citadel, and passes 0 as the third argument.
		TroopBreakdownLine component = tableItem.GetComponent<TroopBreakdownLine>();
		component.Refresh(type, (!(this.context is Citadel)) ? this.defenseProvider.GetTroopCount(type) : this.defenseProvider.GetCitadelTroopCount(type), 0);
	}

	public AgePrimitiveLabel DefenseRatio;

	public AgeTransform NetGroup;

	public AgePrimitiveLabel DefenseNet;

	public AgeTransform TroopsBreakdownGroup;

	public AgeTransform TroopsBreakdownTable;

	public Transform TroopsLinePrefab;

	private ISystemDefenseProvider defenseProvider;

	private List<GroundBattleTroopType> troopsTypes = new List<GroundBattleTroopType>();
}
