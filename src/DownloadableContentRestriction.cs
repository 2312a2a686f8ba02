using Cyrotor;

/// <summary>
/// Gates one element (a faction, a trait, an asset, ...) behind its downloadable content. A mapping
/// restriction also names the element it replaces while the content is accessible.
/// </summary>
public class DownloadableContentRestriction
{
	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string name, DownloadableContentAccessibility requiredAccessibility, bool inverted)
		: this(category, name, null, requiredAccessibility, inverted)
	{
	}

	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string name, string replacedName, DownloadableContentAccessibility requiredAccessibility, bool inverted)
	{
		this.Category = category;
		this.Name = new StaticString(name);
		this.ReplacedName = replacedName;
		this.RequiredAccessibility = requiredAccessibility;
		this.Inverted = inverted;
	}

	public DownloadableContentRestrictionCategory Category { get; private set; }

	public StaticString Name { get; private set; }

	public string ReplacedName { get; private set; }

	public DownloadableContentAccessibility RequiredAccessibility { get; private set; }

	public bool Inverted { get; private set; }

	/// <summary>
	/// True when the content's accessibility holds every required flag (or, inverted, when it doesn't).
	/// </summary>
	public bool IsSatisfiedBy(DownloadableContentAccessibility accessibility)
	{
		bool satisfied = (accessibility & this.RequiredAccessibility) == this.RequiredAccessibility;
		return satisfied != this.Inverted;
	}
}
