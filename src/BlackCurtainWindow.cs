/// <summary>
/// Plain window with no behaviour beyond the base GUI window.
/// </summary>
public class BlackCurtainWindow : GuiWindow
{
}
