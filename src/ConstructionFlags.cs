/*
 * Holds the flag names used by construction checks as StaticString constants, plus two string
 * arrays for callers that need Discard or Prerequisite as a plain-string set.
 */
using Cyrotor;

/// <summary>
/// Flags of the failures a construction check reports, and the flag sets callers pass to it.
/// </summary>
public static class ConstructionFlags
{
	public static readonly StaticString Cancel = new StaticString("Cancel");

	public static readonly StaticString Disable = new StaticString("Disable");

	public static readonly StaticString Discard = new StaticString("Discard");

	public static readonly StaticString EnqueuePrerequisites = new StaticString("EnqueuePrerequisites");

	public static readonly StaticString Faction = new StaticString("Faction");

	public static readonly StaticString Prerequisite = new StaticString("Prerequisite");

	public static readonly StaticString Technology = new StaticString("Technology");

	public static readonly StaticString TechnologyLinkAvailability = new StaticString("TechnologyLinkAvailability");

	public static readonly StaticString UnlockAvailability = new StaticString("UnlockAvailability");

	/// <summary>
	/// Same text as the Discard flag, as a one-element string array.
	/// </summary>
	public static readonly string[] DiscardAsArray = new string[] { "Discard" };

	/// <summary>
	/// Same text as the Prerequisite flag, as a one-element string array.
	/// </summary>
	public static readonly string[] PrerequisiteAsArray = new string[] { "Prerequisite" };
}
