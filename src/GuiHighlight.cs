/// <summary>
/// The frame drawn around a highlighted GUI target during a tutorial step.
/// </summary>
public class GuiHighlight : GuiBehaviour
{
}
