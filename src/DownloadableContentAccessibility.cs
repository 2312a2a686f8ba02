using System;

/// <summary>
/// What a player may do with a downloadable content. The flags are ordered: code compares them
/// with &lt;= and &gt;=, so every flag is above the ones declared before it.
/// </summary>
[Flags]
public enum DownloadableContentAccessibility
{
	None = 0,
	Available = 1,
	Subscribed = 2,
	Shared = 4,
	Activated = 8
}
