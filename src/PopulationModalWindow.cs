/// <summary>
/// Modal window listing the empire's populations.
/// </summary>
public class PopulationModalWindow : GuiModalWindow
{
}
