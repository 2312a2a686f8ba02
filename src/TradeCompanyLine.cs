/// <summary>
/// A line of the trade companies panel: one company of the inspected empire.
/// </summary>
public class TradeCompanyLine : GuiBehaviour
{
	public AgePrimitiveLabel CompanyName;

	public AgePrimitiveImage CompanyIcon;

	public TradingCompany TradingCompany { get; private set; }

	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// Stores both references, then fills the visuals: a null company blanks the name, but the icon
	/// keeps its old image when the company or its definition is missing.
	/// </summary>
	public void Bind(TradingCompany tradingCompany, Empire inspectedEmpire)
	{
		this.TradingCompany = tradingCompany;
		this.InspectedEmpire = inspectedEmpire;
		if (this.CompanyName != null)
		{
			this.CompanyName.Text = (tradingCompany != null) ? tradingCompany.LocalizedName : string.Empty;
		}

		if (this.CompanyIcon != null && tradingCompany != null && tradingCompany.TradingCompanyDefinition != null)
		{
			this.CompanyIcon.Image = Gui.GetTexture(tradingCompany.TradingCompanyDefinition.GuiElementReference, Gui.ImageSize.Small, null);
		}
	}

	/// <summary>
	/// Clears only the references; the label and icon keep what Bind last set.
	/// </summary>
	public void Unbind()
	{
		this.TradingCompany = null;
		this.InspectedEmpire = null;
	}
}
