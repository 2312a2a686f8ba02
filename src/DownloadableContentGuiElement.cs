/// <summary>
/// GUI data of a downloadable content.
/// </summary>
public class DownloadableContentGuiElement : ContentGuiElement
{
}
