/*
 * Builds its set of contents by reflection when constructed: each concrete DownloadableContent
 * subclass in the same assembly that has a public parameterless constructor is instantiated, the
 * list is sorted by Number, and each content is then ignited with this service so it can register
 * what it brings, such as ship custom skins. Name lookups go through the sorted list, and IsShared
 * and the restriction check read the Accessibility flags each content holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The downloadable contents the game knows (each DownloadableContent class of the game) and how
/// accessible each is. A content stays at None until the ownership check (or a test) raises it.
/// </summary>
public class DownloadableContentService : IDownloadableContentService
{
	private readonly List<DownloadableContent> downloadableContents = new List<DownloadableContent>();

	private readonly Dictionary<StaticString, List<string>> shipCustomSkins = new Dictionary<StaticString, List<string>>();

	public DownloadableContentService()
	{
		foreach (Type type in typeof(DownloadableContent).Assembly.GetTypes())
		{
			// GetConstructor with EmptyTypes finds only a public parameterless constructor, so a
			// subclass without one is skipped rather than failing; the abstract base is excluded
			// by IsAbstract.
			if (!type.IsAbstract && typeof(DownloadableContent).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				this.downloadableContents.Add((DownloadableContent)Activator.CreateInstance(type));
			}
		}
		// After sorting, enumeration follows content number. Find returns the first match, so for
		// a repeated name the content with the lower number answers.
		this.downloadableContents.Sort((left, right) => left.Number.CompareTo(right.Number));
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			// Ignite runs inside the constructor; the callbacks still work because field
			// initializers have already created both collections.
			downloadableContent.Ignite(this);
		}
	}

	public IEnumerable<DownloadableContent> EnumerableDownloadableContents
	{
		get
		{
			return this.downloadableContents;
		}
	}

	public DownloadableContentAccessibility GetAccessibility(StaticString name)
	{
		DownloadableContent downloadableContent = this.downloadableContents.Find(content => content.Name == name);
		// An unknown name yields None, which every flag test reads as not accessible.
		return (downloadableContent != null) ? downloadableContent.Accessibility : DownloadableContentAccessibility.None;
	}

	public bool IsShared(StaticString name)
	{
		// Example: Shared|Activated is 12, and 12 & 4 = 4, so the content is shared. An unknown
		// name gives None, so the answer is false.
		return (this.GetAccessibility(name) & DownloadableContentAccessibility.Shared) != DownloadableContentAccessibility.None;
	}

	// False when no content restricts the element; otherwise allowed tells whether every
	// restriction on it is met.
	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string name, out bool allowed)
	{
		allowed = true;
		bool restricted = false;
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			foreach (DownloadableContentRestriction restriction in downloadableContent.Restrictions)
			{
				if (restriction.Category != category || restriction.Name != name)
				{
					continue;
				}
				restricted = true;
				// Example: the restriction requires Available|Activated (9) and the content holds
				// Available|Subscribed (3). Then 3 & 9 = 1, which is not 9, so the restriction is
				// unmet; an inverted restriction would be met.
				bool met = (downloadableContent.Accessibility & restriction.RequiredAccessibility) == restriction.RequiredAccessibility;
				if (restriction.Inverted)
				{
					met = !met;
				}
				// One unmet restriction from any content denies the element. With no matching
				// restriction, allowed stays true and the method returns false.
				allowed &= met;
			}
		}
		return restricted;
	}

	public void RegisterShipCustomSkin(StaticString affinityMapping, string skinName)
	{
		List<string> skins;
		// One list per affinity mapping, created on the first skin registered for it; a repeated
		// skin name is not added twice.
		if (!this.shipCustomSkins.TryGetValue(affinityMapping, out skins))
		{
			skins = new List<string>();
			this.shipCustomSkins.Add(affinityMapping, skins);
		}
		if (!skins.Contains(skinName))
		{
			skins.Add(skinName);
		}
	}

	// Only an activated content has a tutorial to enable; none is activated unless owned.
	public void EnableTutorialIfNewDownloadableContentIsActive()
	{
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Activated) != DownloadableContentAccessibility.None)
			{
				Diagnostics.Log("Downloadable content '{0}' is active.", downloadableContent.Name);
			}
		}
	}

	public IEnumerator<DownloadableContent> GetEnumerator()
	{
		return this.downloadableContents.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}
}
