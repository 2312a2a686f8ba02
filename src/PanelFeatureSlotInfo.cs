/*
 * Describes a ship design slot from an ISlotInfoProvider. It lists the module types the slot
 * accepts, or a "none" label when it accepts any, and shows optional rows for large, symmetrical,
 * multiplier and special cost. Each shown group gets its height from its child's top margin plus
 * the child's height, and the panel is arranged at the end. The provider is kept in a field only
 * for the length of one Bind.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureSlotInfo : GuiPanelFeature
{
	private ISlotInfoProvider slotInfoProvider;

	public AgeTransform ModuleTypeRestrictionsGroup;

	public AgeTransform ModuleTypeRestrictionsTable;

	public AgePrimitiveLabel ModuleTypeRestrictionsNoneLabel;

	public Transform PanelFeatureItemModuleTypeRestrictionItemPrefab;

	public AgeTransform SlotLargeGroup;

	public AgePrimitiveLabel SlotLargeLabel;

	public AgeTransform SlotSymetricalGroup;

	public AgePrimitiveLabel SlotSymetricalLabel;

	public AgeTransform SlotMultiplierGroup;

	public AgePrimitiveImage SlotMultiplier2Icon;

	public AgePrimitiveImage SlotMultiplier3Icon;

	public AgePrimitiveImage SlotMultiplier4Icon;

	public AgePrimitiveLabel SlotMultiplierTitle;

	public AgePrimitiveLabel SlotMultiplierLabel;

	public AgeTransform SpecialCostGroup;

	public AgePrimitiveLabel SpecialCostValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		this.slotInfoProvider = (this.target as ISlotInfoProvider);
		if (this.slotInfoProvider != null)
		{
			// A null or empty restriction array both lead to the "none" label.
			if (this.slotInfoProvider.ModuleTypeRestrictions != null && this.slotInfoProvider.ModuleTypeRestrictions.Length > 0)
			{
				this.ModuleTypeRestrictionsTable.Visible = true;
				this.ModuleTypeRestrictionsNoneLabel.Visible = false;
				// Reserves one child per restriction from the prefab, then fills each through
				// RefreshSlotCategory before arranging the table.
				this.ModuleTypeRestrictionsTable.ReserveChildren(this.slotInfoProvider.ModuleTypeRestrictions.Length, this.PanelFeatureItemModuleTypeRestrictionItemPrefab, "SlotRestriction");
				this.ModuleTypeRestrictionsTable.RefreshChildrenArray<string>(this.slotInfoProvider.ModuleTypeRestrictions, new AgeTransform.RefreshTableItem<string>(this.RefreshSlotCategory));
				this.ModuleTypeRestrictionsTable.ArrangeChildren(false);
				// Group height equals the table's top margin plus the table height, so the group
				// grows with the number of restrictions.
				this.ModuleTypeRestrictionsGroup.Height = this.ModuleTypeRestrictionsTable.PixelMarginTop + this.ModuleTypeRestrictionsTable.Height;
			}
			else
			{
				this.ModuleTypeRestrictionsTable.Visible = false;
				this.ModuleTypeRestrictionsNoneLabel.Visible = true;
				this.ModuleTypeRestrictionsGroup.Height = this.ModuleTypeRestrictionsNoneLabel.AgeTransform.PixelMarginTop + this.ModuleTypeRestrictionsNoneLabel.AgeTransform.Height;
			}
			this.SlotLargeGroup.Visible = this.slotInfoProvider.IsLarge;
			if (this.SlotLargeGroup.Visible)
			{
				this.SlotLargeLabel.Text = "%PanelFeatureSlotLargeDescription";
				this.SlotLargeGroup.Height = this.SlotLargeLabel.AgeTransform.PixelMarginTop + this.SlotLargeLabel.AgeTransform.Height;
			}
			this.SlotSymetricalGroup.Visible = this.slotInfoProvider.IsSymetrical;
			if (this.SlotSymetricalGroup.Visible)
			{
				this.SlotSymetricalLabel.Text = "%PanelFeatureSlotSymetricalDescription";
				this.SlotSymetricalGroup.Height = this.SlotSymetricalLabel.AgeTransform.PixelMarginTop + this.SlotSymetricalLabel.AgeTransform.Height;
			}
			// The multiplier row shows only above 1. A multiplier of 2 or 3 picks the matching
			// icon, and 4 or more picks the third icon. A value such as 2.5 shows the row with
			// none of the three icons.
			this.SlotMultiplierGroup.Visible = (this.slotInfoProvider.Multiplier > 1f);
			if (this.SlotMultiplierGroup.Visible)
			{
				this.SlotMultiplier2Icon.Visible = (this.slotInfoProvider.Multiplier == 2f);
				this.SlotMultiplier3Icon.Visible = (this.slotInfoProvider.Multiplier == 3f);
				this.SlotMultiplier4Icon.Visible = (this.slotInfoProvider.Multiplier >= 4f);
				string multiplierText = this.slotInfoProvider.Multiplier.ToString(0, false, false);
				this.SlotMultiplierTitle.Text = Gui.Localize("%PanelFeatureSlotMultiplierTitle", new object[]
				{
					multiplierText
				});
				this.SlotMultiplierLabel.Text = Gui.Localize("%PanelFeatureSlotMultiplierDescription", new object[]
				{
					multiplierText
				});
				this.SlotMultiplierGroup.Height = this.SlotMultiplierLabel.AgeTransform.PixelMarginTop + this.SlotMultiplierLabel.AgeTransform.Height;
			}
			string specialCost = this.slotInfoProvider.SpecialCost;
			this.SpecialCostGroup.Visible = !string.IsNullOrEmpty(specialCost);
			if (this.SpecialCostGroup.Visible)
			{
				this.SpecialCostValue.Text = specialCost;
			}
			// Cleared once the slot is described, so the provider is not held between Binds.
			this.slotInfoProvider = null;
		}
		else
		{
			base.FailAndHide("Invalid slot info", new object[0]);
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	/// <summary>
	/// Called once per restriction string. The string is turned into a StaticString to look up its
	/// GUI element, and the element's small texture and title go into the item's ValueDuplet, which
	/// the prefab must carry.
	/// </summary>
	private void RefreshSlotCategory(AgeTransform item, string category, int index)
	{
		GuiElement guiElement = Gui.GetGuiElement((StaticString)category);
		ValueDuplet categoryDuplet = item.GetComponent<ValueDuplet>();
		categoryDuplet.Symbol.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
		categoryDuplet.Value.Text = guiElement.Title;
	}
}
