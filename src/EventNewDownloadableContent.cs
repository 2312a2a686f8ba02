/*
 * Empire event announcing to an empire a newly available downloadable content item.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventNewDownloadableContent : EmpireEvent
{
    public EventNewDownloadableContent(Empire empire, DownloadableContent downloadableContent) : base(empire)
    {
        this.DownloadableContent = downloadableContent;
    }

    public DownloadableContent DownloadableContent { get; private set; }
}
