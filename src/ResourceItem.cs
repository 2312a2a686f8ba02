/*
 * Shows one resource as an icon and a label: either the stock with the net in parentheses, read
 * from the bound resource's cache, or a single fixed amount. Each Bind stores its display options,
 * points the tooltip at the resource and refreshes at once.
 */
using Cyrotor.Extensions;

/// <summary>
/// One resource in a resource list: its icon, and either its stock and net gain at a location or a
/// fixed amount (a cost, a gain).
/// </summary>
public class ResourceItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel ValueLabel;

	public AgeTooltip Tooltip;

	private bool usePlusForNet;

	private bool showSmallValueDecimal = true;

	private float? fixedAmount;

	public GuiLocatedResource GuiLocatedResource { get; private set; }

	public virtual void Bind(GuiLocatedResource guiLocatedResource, bool firstRefresh, bool usePlusForNet, bool showSmallValueDecimal = true)
	{
		this.GuiLocatedResource = guiLocatedResource;
		this.usePlusForNet = usePlusForNet;
		this.showSmallValueDecimal = showSmallValueDecimal;
		// Clearing the fixed amount makes Refresh show stock and net.
		this.fixedAmount = null;
		// The cache is refreshed only when asked; other binds read values cached earlier.
		if (firstRefresh)
		{
			guiLocatedResource.RefreshValuesCache();
		}

		this.SetTooltipProperties();
		this.Refresh();
	}

	/// <summary>
	/// Keeps the sign and decimal options left by the previous bind.
	/// </summary>
	public void Bind(GuiLocatedResource guiLocatedResource, float amount)
	{
		this.GuiLocatedResource = guiLocatedResource;
		this.fixedAmount = amount;
		this.SetTooltipProperties();
		this.Refresh();
	}

	public void Bind(GuiLocatedResource guiLocatedResource, float amount, bool usePlusForNet, bool showSmallValueDecimal)
	{
		// Set before delegating, because the two-argument Bind does not touch them.
		this.usePlusForNet = usePlusForNet;
		this.showSmallValueDecimal = showSmallValueDecimal;
		this.Bind(guiLocatedResource, amount);
	}

	public virtual void SetTooltipProperties()
	{
		if (this.Tooltip != null)
		{
			this.Tooltip.Target = this.GuiLocatedResource;
		}
	}

	public void Refresh()
	{
		if (this.GuiLocatedResource == null)
		{
			return;
		}

		if (this.Icon != null)
		{
			this.Icon.Image = this.GuiLocatedResource.GetImage(Gui.ImageSize.Small);
		}

		if (this.ValueLabel == null)
		{
			return;
		}

		// A fixed amount is shown alone and without a forced sign.
		if (this.fixedAmount.HasValue)
		{
			this.ValueLabel.Text = this.Format(this.fixedAmount.Value, false);
			return;
		}

		float net = this.GuiLocatedResource.GetNetValueFromCache();
		this.ValueLabel.Text = string.Format("{0} ({1})", this.Format(this.GuiLocatedResource.GetStockValueFromCache(), false), this.Format(net, this.usePlusForNet));
	}

	// Values under 10 keep one decimal when asked to.
	private string Format(float value, bool signed)
	{
		// One decimal only for values between -10 and 10 that are not whole: 2.5 keeps it, while 2
		// and 12.5 get none.
		int decimals = (this.showSmallValueDecimal && value > -10f && value < 10f && value != (int)value) ? 1 : 0;
		return value.ToString(decimals, false, signed);
	}
}
