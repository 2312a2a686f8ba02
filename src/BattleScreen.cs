/// <summary>
/// The screen that plays a space battle. Its buttons switch the battle camera between modes.
/// </summary>
public class BattleScreen : GuiWindow
{
	private int cameraMode;

	private void OnSwitchCameraModeCb(int cameraMode)
	{
		this.cameraMode = cameraMode;
	}
}
