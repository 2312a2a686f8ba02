/*
 * Lists the inspected empire's hero unlock gauges in a table of prefab rows. BindInspectedEmpire
 * must get a non-null empire, since it reads that empire's DepartmentOfEducation. Empire refreshes
 * and changes to the active heroes collection mark the panel dirty. Showing the panel refreshes it
 * at once, and hiding it unbinds every gauge item in the table.
 */
using System.ComponentModel;
using UnityEngine;

public class HeroUnlockSidePanel : SidePanel
{
	public Transform HeroUnlockGaugePrefab;

	public AgeTransform HeroUnlockGaugesTable;

	private DepartmentOfEducation departmentOfEducation;

	private Empire privateInspectedEmpire;

	public DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		// The setter moves the ActiveHeroesCollectionChange subscription from the old department
		// to the new one; null only detaches.
		private set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			}
		}
	}

	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		private set
		{
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed -= this.Empire_Refreshed;
			}
			this.privateInspectedEmpire = value;
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed += this.Empire_Refreshed;
			}
		}
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.DepartmentOfEducation = this.InspectedEmpire.GetAgency<DepartmentOfEducation>();
	}

	public void UnbindInspectedEmpire()
	{
		this.DepartmentOfEducation = null;
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The row count is reserved to match the gauges array before binding, so each gauge gets
		// one row, which BindGaugeItem binds using its index.
		this.HeroUnlockGaugesTable.ReserveChildren(this.DepartmentOfEducation.HeroUnlockGauges.Length, this.HeroUnlockGaugePrefab, "GaugeItem");
		this.HeroUnlockGaugesTable.RefreshChildrenIList(this.DepartmentOfEducation.HeroUnlockGauges, new AgeTransform.RefreshTableItem<HeroUnlockGauge>(this.BindGaugeItem));
		this.HeroUnlockGaugesTable.ArrangeChildren(false);
		this.ContentGroup.Height = this.HeroUnlockGaugesTable.Height;
		// The height is the table height plus the content group's top and bottom margins.
		base.AgeTransform.Height = this.ContentGroup.PixelMarginTop + this.ContentGroup.Height + this.ContentGroup.PixelMarginBottom;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.RefreshNow();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		HeroUnlockGaugeItem[] gaugeItems = this.HeroUnlockGaugesTable.GetComponentsInChildren<HeroUnlockGaugeItem>();
		if (gaugeItems != null)
		{
			for (int i = 0; i < gaugeItems.Length; i++)
			{
				gaugeItems[i].Unbind();
			}
		}
	}

	private void BindGaugeItem(AgeTransform tableItem, HeroUnlockGauge gauge, int index)
	{
		HeroUnlockGaugeItem gaugeItem = tableItem.GetComponentInChildren<HeroUnlockGaugeItem>();
		if (gaugeItem != null)
		{
			gaugeItem.Bind(gauge);
			gaugeItem.Refresh();
			// The separator is hidden only on the last row; with 3 gauges, index 2 has no
			// separator.
			gaugeItem.Separator.Visible = (index != this.DepartmentOfEducation.HeroUnlockGauges.Length - 1);
		}
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void Empire_Refreshed(object sender)
	{
		this.Dirty = true;
	}
}
