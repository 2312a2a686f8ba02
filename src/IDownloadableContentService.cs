/*
 * Queries downloadable contents by name: accessibility, sharing and restriction checks. It also
 * registers custom ship skins per affinity mapping and can enable the tutorial when new content is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Knows the downloadable contents and how accessible each one is.
/// </summary>
public interface IDownloadableContentService : IService, IEnumerable<DownloadableContent>, IEnumerable
{
	IEnumerable<DownloadableContent> EnumerableDownloadableContents { get; }

	DownloadableContentAccessibility GetAccessibility(StaticString name);

	bool IsShared(StaticString name);

	/// <summary>
	/// Uses the Try pattern: the return value says whether a verdict was reached, and allowed
	/// carries that verdict.
	/// </summary>
	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string name, out bool allowed);

	void RegisterShipCustomSkin(StaticString affinityMapping, string skinName);

	void EnableTutorialIfNewDownloadableContentIsActive();
}
