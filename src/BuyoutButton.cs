/// <summary>
/// A button that buys a construction out with one empire resource; the resource name is appended
/// to "Empire" to give the treasury's resource (EmpireMoney, EmpireEmpirePoint).
/// </summary>
public class BuyoutButton : GuiBehaviour
{
	public BuyoutButton.BuyoutResource Resource;

	public AgePrimitiveLabel CostLabel;

	public AgeTooltip Tooltip;

	public enum BuyoutResource
	{
		Money,
		EmpirePoint
	}
}
