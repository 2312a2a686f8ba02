/*
 * Shows one auction instruction as a row: location icon and name, the affected element, the
 * action, the upkeep saved and the immediate gain. Bind stores the instruction, and RefreshContent
 * then fills every widget from it. It resolves the element through GetElementGuiWrapper, which
 * picks a lookup by auction type; when there is no wrapper, the raw element name is shown. Unbind
 * clears only the client, so AuctionInstruction stays readable afterwards.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class BailiffReportNotificationLine : GuiBehaviour
{
	public AuctionInstruction AuctionInstruction { get; private set; }

	private GameObject Client { get; set; }

	public void Bind(AuctionInstruction auctionInstruction, GameObject client)
	{
		this.Client = client;
		this.AuctionInstruction = auctionInstruction;
	}

	public void Unbind()
	{
		this.Client = null;
	}

	public void RefreshContent()
	{
		// RefreshContent needs a bound instruction; every line below dereferences it.
		Gui.AssertNotNull(this.AuctionInstruction);
		this.LocationIcon.Image = Gui.GetTexture(this.AuctionInstruction.LocationTypeName, Gui.ImageSize.Small, null);
		this.LocationIcon.AgeTransform.AgeTooltip.Content = Gui.GetTitle(this.AuctionInstruction.LocationTypeName);
		// A localized title is used when the location name maps to a GUI element, and the raw name
		// otherwise.
		Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement(this.AuctionInstruction.LocationName);
		if (guiElement != null)
		{
			this.LocationLabel.Text = guiElement.Title;
		}
		else
		{
			this.LocationLabel.Text = this.AuctionInstruction.LocationName;
		}
		GuiWrapper elementGuiWrapper = this.GetElementGuiWrapper();
		// With a wrapper, the icon, title and typed tooltip come from it. Without one, the icon is
		// hidden, the raw element name is shown and the tooltip data is released, so no target
		// from an earlier instruction remains.
		if (elementGuiWrapper != null)
		{
			this.ElementIcon.Visible = true;
			this.ElementIcon.Image = elementGuiWrapper.GetImage(Gui.ImageSize.Large);
			this.ElementLabel.Text = elementGuiWrapper.Title;
			this.ElementTooltip.Class = elementGuiWrapper.TooltipClass;
			this.ElementTooltip.Content = elementGuiWrapper.Title;
			this.ElementTooltip.Target = elementGuiWrapper;
			this.ElementTooltip.Context = Gui.PlayerEmpire;
		}
		else
		{
			this.ElementIcon.Visible = false;
			this.ElementLabel.Text = this.AuctionInstruction.ElementName;
			this.ElementTooltip.ReleaseData();
		}
		this.ActionLabel.Text = Gui.GetTitle(this.AuctionInstruction.ActionName);
		this.ActionLabel.AgeTransform.AgeTooltip.Content = Gui.GetDescription(this.AuctionInstruction.ActionName);
		this.UpkeepLabel.Text = this.FormatResourceAmounts(this.AuctionInstruction.SavedUpkeep);
		this.GainLabel.Text = this.FormatResourceAmounts(this.AuctionInstruction.ImmediateGain);
	}

	/// <summary>
	/// Builds a space-separated list of amount and resource-symbol pairs, skipping entries that
	/// have no resource name or a zero amount. A null array gives an empty string. Every kept entry
	/// is prefixed by a space, so a non-empty result starts with one. Example: amounts {A, 5} and
	/// {B, 0} give " 5 " followed by A's symbol; B is dropped.
	/// </summary>
	private string FormatResourceAmounts(AuctionInstruction.ResourceAmount[] amounts)
	{
		string amountsText = string.Empty;
		if (amounts == null)
		{
			return amountsText;
		}
		for (int i = 0; i < amounts.Length; i++)
		{
			if (!string.IsNullOrEmpty(amounts[i].ResourceName) && amounts[i].Amount != 0f)
			{
				amountsText = string.Concat(new string[]
				{
					amountsText,
					" ",
					Cyrotor.Extensions.FloatExtensions.ToString(amounts[i].Amount, 0, false, false),
					" ",
					Gui.GetSymbolString(amounts[i].ResourceName, true, false)
				});
			}
		}
		return amountsText;
	}

	/// <summary>
	/// Returns null for a type not listed here or when a lookup finds nothing. RefreshContent then
	/// falls back to the raw name.
	/// </summary>
	private GuiWrapper GetElementGuiWrapper()
	{
		GuiWrapper result = null;
		switch (this.AuctionInstruction.Type)
		{
		case AuctionInstruction.AuctionType.Hero:
			result = new GuiHero(this.AuctionInstruction.ElementName);
			break;
		case AuctionInstruction.AuctionType.Improvement:
		{
			IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
			ConstructibleElement constructibleElement;
			if (database.TryGetValue(this.AuctionInstruction.ElementName, out constructibleElement))
			{
				// The constructible is wrapped through the provider service; the cast yields null
				// when the result is not a GuiWrapper.
				result = (Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructibleElement) as GuiWrapper);
			}
			break;
		}
		case AuctionInstruction.AuctionType.Law:
			result = Gui.GuiWrapperProviderService.GetGuiLaw(this.AuctionInstruction.ElementName);
			break;
		case AuctionInstruction.AuctionType.Resource:
			result = Gui.GuiWrapperProviderService.GetGuiResource(this.AuctionInstruction.ElementName);
			break;
		case AuctionInstruction.AuctionType.Ship:
		{
			IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
			ShipDesign shipDesign;
			if (service.TryGetValue(this.AuctionInstruction.ElementName, out shipDesign))
			{
				result = new GuiShipDesign(shipDesign);
			}
			break;
		}
		case AuctionInstruction.AuctionType.HackingProgram:
			result = Gui.GuiWrapperProviderService.GetGuiHackingProgram(this.AuctionInstruction.ElementName);
			break;
		}
		return result;
	}

	public AgePrimitiveImage LocationIcon;

	public AgePrimitiveLabel LocationLabel;

	public AgePrimitiveImage ElementIcon;

	public AgePrimitiveLabel ElementLabel;

	public AgeTooltip ElementTooltip;

	public AgePrimitiveLabel ActionLabel;

	public AgePrimitiveLabel UpkeepLabel;

	public AgePrimitiveLabel GainLabel;
}
