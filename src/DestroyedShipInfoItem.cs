/*
 * Keeps the destroyed-ship record a GUI line is bound to.
 */
using Cyrotor.Unity.Gui;

public class DestroyedShipInfoItem : GuiBehaviour
{
	public DestroyedShipInfo ShipInfo { get; private set; }

	public void Refresh(DestroyedShipInfo shipInfo)
	{
		this.ShipInfo = shipInfo;
	}
}
