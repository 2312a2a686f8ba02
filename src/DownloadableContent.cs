using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// A downloadable content: its number, name, store app id and the restrictions it puts on the
/// game's elements. Accessibility starts at None; only the owner check (or a test) raises it.
/// </summary>
public abstract class DownloadableContent
{
	protected DownloadableContent(uint number, StaticString name, uint steamAppId, DownloadableContentType type, bool isVisible, DownloadableContentSharing sharing)
	{
		this.Number = number;
		this.Name = name;
		this.SteamAppId = steamAppId;
		this.Type = type;
		this.IsVisible = isVisible;
		this.Sharing = sharing;
		this.Accessibility = DownloadableContentAccessibility.None;
		this.Restrictions = new List<DownloadableContentRestriction>();
	}

	public uint Number { get; private set; }

	public StaticString Name { get; private set; }

	public uint SteamAppId { get; private set; }

	public DownloadableContentType Type { get; private set; }

	public bool IsVisible { get; private set; }

	public DownloadableContentSharing Sharing { get; private set; }

	public DownloadableContentAccessibility Accessibility { get; set; }

	public List<DownloadableContentRestriction> Restrictions { get; private set; }

	public abstract string Description { get; }

	/// <summary>
	/// Accessibility levels compared against a content's accessibility (at or above Activated
	/// counts as activated).
	/// </summary>
	public static class Status
	{
		public const DownloadableContentAccessibility Available = DownloadableContentAccessibility.Available;

		public const DownloadableContentAccessibility Activated = DownloadableContentAccessibility.Activated;
	}

	/// <summary>
	/// Called once the service knows the content; subclasses register what the content brings.
	/// </summary>
	public virtual void Ignite(IDownloadableContentService downloadableContentService)
	{
	}
}
