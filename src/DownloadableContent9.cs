using Cyrotor;

/// <summary>
/// Content 9, the pirates content. Only its name is used: the checks ask the content service whether it is shared.
/// </summary>
public class DownloadableContent9
{
    internal static readonly StaticString ReadOnlyName = new StaticString("DownloadableContent9");
}
