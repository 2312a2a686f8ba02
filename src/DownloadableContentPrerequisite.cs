using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds when the downloadable content named by the element text is shared in the session.
/// </summary>
public class DownloadableContentPrerequisite : Prerequisite
{
	public DownloadableContentPrerequisite()
	{
	}

	// Whether the downloadable content is shared does not depend on any context.
	public bool Check()
	{
		return this.Check(null);
	}

	public override bool Check(PrerequisiteContext context)
	{
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		bool met = downloadableContentService != null && !string.IsNullOrEmpty(this.PrerequisiteContent) && downloadableContentService.IsShared(this.PrerequisiteContent.Trim());
		return met != this.Inverted;
	}
}
