/*
 * Computes the quantity and price of a resource offered for sale for the player empire on demand.
 * Each getter reads the current player stock or asks the trading service again, and nothing is
 * cached between calls.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// A resource of the player's stock as the marketplace offers it for sale: its quantity is the player's stock,
/// its price the trading service's sellout price.
/// </summary>
public class GuiSalableResource : GuiWrapper, IGuiTradable
{
	/// <summary>
	/// Held as a weak reference. When it or its target is null, every price reads as 0.
	/// </summary>
	private readonly WeakReference<ITradingManagementService> tradingManagementService;

	public GuiSalableResource(GuiResource guiResource) : base((string)guiResource.Name)
	{
		this.GuiResource = guiResource;
		this.tradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
	}

	public GuiResource GuiResource { get; private set; }

	public Color Color
	{
		get
		{
			return this.GuiResource.GetColor(Gui.PlayerEmpire);
		}
	}

	public int Quantity
	{
		get
		{
			Empire empire = Gui.PlayerEmpire;
			// The float stock is truncated toward zero, so a stock of 12.9 shows a quantity of 12.
			return (int)this.GuiResource.GetStockValue(empire.SimulationObject, empire.GetAgency<DepartmentOfTheTreasury>());
		}
	}

	public float UnitPrice
	{
		get
		{
			return this.GetTotalPrice(1, DepartmentOfTheTreasury.Resources.EmpireMoney);
		}
	}

	public float Tendancy
	{
		get
		{
			return 0f;
		}
	}

	/// <summary>
	/// The quantity is first turned into a sellout value, and that value into a price in the given
	/// currency for the player empire. UnitPrice calls this with a quantity of 1 in empire money.
	/// </summary>
	public float GetTotalPrice(int quantity, StaticString currency)
	{
		if (this.tradingManagementService == null || this.tradingManagementService.Target == null)
		{
			return 0f;
		}
		float value = this.tradingManagementService.Target.GetTradableResourceValue(TradableTransactionType.Sellout, this.Name, quantity);
		return this.tradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, currency, Gui.PlayerEmpire, value);
	}
}
