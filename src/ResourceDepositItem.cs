// The game's item of one resource deposit on a planet label or card.
public class ResourceDepositItem : GuiBehaviour
{
	public GuiResourceDeposit GuiResourceDeposit { get; private set; }

	public void Refresh(GuiResourceDeposit guiResourceDeposit)
	{
		this.GuiResourceDeposit = guiResourceDeposit;
	}
}
