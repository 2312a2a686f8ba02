/// <summary>
/// The panel of the game overlay showing the empire's lifeforce status.
/// </summary>
public class LifeforceStatusPanel : GuiPanel
{
}
