/*
 * Shows one marketplace advertisement as a single label, truncated to fit. The label holds the
 * advertiser's leader name, or an anonymous placeholder, followed by a localized need text with
 * the item's colored symbol and title. The stored empire and item name let IsBoundTo match this
 * item against an advertisement.
 */
namespace Cyrotor.Gui
{
	using System;
	using Cyrotor.Unity.Gui;
	using UnityEngine;

	public class AdItem : GuiBehaviour
	{
		public static readonly StaticString AdvertisementDescLoc = "%AdCreationModalWindowResourceNeed";

		public static readonly StaticString AnonymousEmpireLoc = "%AdCreationModalWindowAnonymousEmpire";

		public AgePrimitiveLabel Label;

		private GuiEmpire empire;

		private StaticString itemName;

		public float ActualWidth
		{
			get
			{
				return this.AgeTransform.Width;
			}
		}

		public void Bind(GuiEmpire empire, StaticString itemName, bool anonymous)
		{
			this.empire = empire;
			this.itemName = itemName;
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(itemName);
			// Extents are computed before TruncateStringWithSuffix fits the two text parts to this
			// label.
			this.Label.AgeTransform.ComputeExtents(0f, 0f);
			string content = anonymous ? global::Gui.Localize(AnonymousEmpireLoc) : this.empire.GetLeaderName(global::Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
			string content2 = "#REVERT# " + global::Gui.Localize(AdvertisementDescLoc, global::Gui.ColorizeText(extendedGuiElement.SymbolString + " " + global::Gui.Localize(extendedGuiElement.Title), extendedGuiElement.Color));
			string label;
			AgeUtils.TruncateStringWithSuffix(content, content2, this.Label, out label, '.');
			this.Label.Text = label;
		}

		public void Bind(MarketplaceAdvertisement advertisement, bool widthFitContent = false)
		{
			GuiEmpire guiEmpire = global::Gui.GuiWrapperProviderService.GetGuiEmpire(advertisement.EmpireIndex);
			this.Bind(guiEmpire, advertisement.ItemName, advertisement.IsAnonymous);
		}

		public void Unbind()
		{
			this.Label.Text = string.Empty;
			this.empire = null;
			this.itemName = null;
		}

		public bool IsBoundTo(MarketplaceAdvertisement ad)
		{
			return this.IsBoundTo(ad.EmpireIndex, ad.ItemName);
		}

		public bool IsBoundTo(int empireIndex, StaticString itemName)
		{
			// Both fields must be set, so an unbound item, or one after Unbind, never matches. The
			// empire is compared by Index and the item by name.
			return this.empire != null && this.empire.Index == empireIndex && this.itemName != null && this.itemName == itemName;
		}
	}
}
