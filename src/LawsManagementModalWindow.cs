// The game's modal window LawsManagementModalWindow.
public class LawsManagementModalWindow : GuiModalWindow
{
}
