/*
 * Presents a trading company for tooltips and economy panels. The wrapped company supplies the
 * title, level, loss state and income. The headquarters is found by scanning the game's empires
 * for the owner and asking the colonized system repository about the headquarters node. Static
 * helpers fill resource income rows and work out where a company structure sits, and the instance
 * methods lay out the income table and join node names into readable lists.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class GuiTradingCompany : GuiWrapper
{
	public GuiTradingCompany(TradingCompany tradingCompany) : base(tradingCompany.TradingCompanyDefinition.GuiElementReference.Name)
	{
		this.TradingCompany = tradingCompany;
	}

	public TradingCompany TradingCompany
	{
		get;
		private set;
	}

	public override string TooltipClass
	{
		get { return "TradingCompany"; }
	}

	public override string Title
	{
		get { return this.TradingCompany.LocalizedName; }
	}

	public override string Category
	{
		get { return "CategoryTradingCompany"; }
	}

	public int Level
	{
		// Shown one higher than the stored level, so a stored 0 reads as 1.
		get { return 1 + this.TradingCompany.Level; }
	}

	public ColonizedStarSystem HeadquarterLocation
	{
		get
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			IGameService service2 = Services.GetService<IGameService>();
			foreach (Empire empire in (service2.Game as Game).Empires)
			{
				ColonizedStarSystem result;
				// Only the owning empire's colonized system at the headquarters node matches; the
				// result is null when there is none.
				if (empire.Index == this.TradingCompany.OwnedByEmpireIndex && service.TryGetValue(empire, this.TradingCompany.HeadquartersNodePosition, out result))
				{
					return result;
				}
			}

			return null;
		}
	}

	public bool IsLost
	{
		get
		{
			return this.TradingCompany.IsLost;
		}
	}

	public int TurnsBeforeDestruction
	{
		get
		{
			return this.TradingCompany.TurnsBeforeDestruction;
		}
	}

	public static void CommonRefreshResourceIncome(AgeTransform item, ResourceIncomeItem resourceIncome)
	{
		// Amounts below 0.05 hide the row. Above 5 the value is formatted with precision argument
		// 0, otherwise 1: 12.7 gets 0, 3.25 gets 1, and exactly 5 still gets 1.
		if (resourceIncome.Amount < 0.05f)
		{
			item.Visible = false;
		}
		else
		{
			item.Visible = true;
			ValueDuplet component = item.GetComponent<ValueDuplet>();
			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(resourceIncome.ResourceDefinitionName);
			component.Symbol.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			component.Symbol.TintColor = extendedGuiElement.Color;
			if (resourceIncome.Amount > 5f)
			{
				component.Value.Text = resourceIncome.Amount.ToString(0, false, false);
				return;
			}

			component.Value.Text = resourceIncome.Amount.ToString(1, false, false);
		}
	}

	public static void GetStructureLocation(TradingCompanyStructure structure, out string localizedName, out IGameEntityWithGalaxyPosition location, out Color ownerColor)
	{
		IGameEntity supportingEntity = structure.GetSupportingEntity();
		// A colonized star system provides its node name and its owner's colour.
		if (supportingEntity is ColonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)((object)supportingEntity);
			location = colonizedStarSystem;
			localizedName = colonizedStarSystem.Node.LocalizedName;
			ownerColor = colonizedStarSystem.Empire.Color;
		}
		else if (supportingEntity is Mothership)
		{
			Mothership mothership = (Mothership)((object)supportingEntity);
			GuiShip guiShip = new GuiShip(mothership);
			localizedName = Gui.Localize(guiShip.Title);
			Fleet fleet = mothership.Garrison as Fleet;
			// A mothership inside a fleet is located by that fleet; otherwise it is placed at its
			// wreckage node and drawn in grey.
			if (fleet != null)
			{
				location = fleet;
				ownerColor = fleet.DisplayedEmpire.Color;
			}
			else
			{
				IPositioningService service = Services.GetService<IPositioningService>();
				Gui.AssertNotNull(service);
				GameNode gameNode = service.GetGameNode(mothership.WreckageNodePosition);
				Gui.AssertNotNull(gameNode);
				location = gameNode;
				ownerColor = Color.grey;
			}
		}
		else
		{
			// Any other supporting entity type throws, so callers may only pass structures on star
			// systems or motherships.
			throw new NotImplementedException("StructureSupportingEntity");
		}
	}

	public void FormatResourceIncome(AgeTransform incomeTable, Transform prefab, AgeTooltip tooltip)
	{
		// The table is shown and refreshed only when there is income; otherwise it is hidden and
		// the tooltip switches to the no-income text.
		if (this.TradingCompany.ResourceIncome.Count > 0)
		{
			incomeTable.Visible = true;
			incomeTable.ReserveChildren(this.TradingCompany.ResourceIncome.Count, prefab, "TradeIncome");
			incomeTable.RefreshChildrenIList<ResourceIncomeItem>(this.TradingCompany.ResourceIncome.Items, new AgeTransform.RefreshTableItem<ResourceIncomeItem>(this.RefreshResourceIncome));
			incomeTable.ArrangeChildren(false);
			tooltip.Content = "%EconomyTradeIncomeDescription";
		}
		else
		{
			incomeTable.Visible = false;
			tooltip.Content = "%EconomyTradeNoIncomeDescription";
		}
	}

	public string GetNodesWhereIncomeIsLeeched()
	{
		List<GameNode> gameNodesWhereRoutesIncomeIsLeeched = this.TradingCompany.GetGameNodesWhereRoutesIncomeIsLeeched();
		return FormatListOfNodes(gameNodesWhereRoutesIncomeIsLeeched);
	}

	public string GetNodesWhereIncomeIsNegated()
	{
		List<GameNode> gameNodesWhereRoutesIncomeIsNegated = this.TradingCompany.GetGameNodesWhereRoutesIncomeIsNegated();
		return FormatListOfNodes(gameNodesWhereRoutesIncomeIsNegated);
	}

	private void RefreshResourceIncome(AgeTransform item, ResourceIncomeItem incomeItem, int index)
	{
		GuiTradingCompany.CommonRefreshResourceIncome(item, incomeItem);
	}

	private string FormatListOfNodes(List<GameNode> gameNodes)
	{
		// Joins names as A, B & C for three nodes and A & B for two, returns the single name for
		// one node, and returns an empty string for none.
		if (gameNodes.Count > 1)
		{
			string text = gameNodes[0].LocalizedName;
			for (int i = 1; i < gameNodes.Count - 1; i++)
			{
				text = text + ", " + gameNodes[i].LocalizedName;
			}
			text = text + " & " + gameNodes[gameNodes.Count - 1].LocalizedName;
			return text;
		}
		if (gameNodes.Count == 1)
		{
			return gameNodes[0].LocalizedName;
		}

		return string.Empty;
	}
}
