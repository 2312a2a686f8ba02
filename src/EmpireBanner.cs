/// <summary>
/// The banner of the game overlay showing the inspected empire's resources.
/// </summary>
public class EmpireBanner : GuiPanel
{
	/// <summary>
	/// BindInspectedEmpire sets this and also sets Dirty so the banner refreshes; unbinding clears
	/// it without marking the banner dirty.
	/// </summary>
	public Empire InspectedEmpire { get; private set; }

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		this.InspectedEmpire = null;
	}

	/// <summary>
	/// Writes the empire's money stock and, when asked, its net income per turn ("stock (+net)").
	/// </summary>
	public static void RefreshEmpireMoneyLabel(GuiSimulationProperty netProperty, AgePrimitiveLabel label, Empire empire, bool showNet, bool highlight, bool compact = false)
	{
		EmpireBanner.RefreshStockLabel(netProperty, label, empire, DepartmentOfTheTreasury.Resources.EmpireMoney, showNet, highlight, compact);
	}

	public static void RefreshEmpireManpowerLabel(GuiSimulationProperty netProperty, AgePrimitiveLabel label, Empire empire, bool showNet, bool highlight, bool compact = false)
	{
		EmpireBanner.RefreshStockLabel(netProperty, label, empire, DepartmentOfTheTreasury.Resources.EmpireManpower, showNet, highlight, compact);
	}

	/// <summary>
	/// Empire point labels are always written plain, never highlighted or compact.
	/// </summary>
	public static void RefreshEmpirePointLabel(GuiSimulationProperty netProperty, AgePrimitiveLabel label, Empire empire, bool showNet)
	{
		EmpireBanner.RefreshStockLabel(netProperty, label, empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, showNet, false, false);
	}

	private static void RefreshStockLabel(GuiSimulationProperty netProperty, AgePrimitiveLabel label, Empire empire, StaticString resourceName, bool showNet, bool highlight, bool compact)
	{
		// A missing label or empire leaves the label's text as it was.
		if (label == null || empire == null)
		{
			return;
		}
		float stock;
		empire.GetAgency<DepartmentOfTheTreasury>().TryGetResourceStockValue(empire.SimulationObject, resourceName, out stock, true);
		// Compact text floors the stock, so 12.7 shows as 12, while the "0" format rounds, so 12.7
		// shows as 13.
		string text = compact ? UnityEngine.Mathf.Floor(stock).ToString() : stock.ToString("0");
		if (showNet && netProperty != null)
		{
			// The net is read from the empire property whose name netProperty carries.
			float net = empire.GetPropertyValue(netProperty.Name);
			// A positive or zero net gets a plus sign, and a negative net keeps its own minus. For
			// example, a stock of 120 and a net of -4.6 give "120 (-5)".
			text = string.Format("{0} ({1}{2})", text, (net >= 0f) ? "+" : string.Empty, net.ToString("0"));
		}
		label.Text = highlight ? Gui.HighlightText(text) : text;
	}
}
