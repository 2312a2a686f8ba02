using Cyrotor;

/// <summary>
/// Tags a constructible carries in its data to opt out of some treatments.
/// </summary>
public static class ConstructibleTags
{
	public static readonly StaticString TagNoBuyout = new StaticString("NoBuyout");

	public static readonly StaticString TagNoOmniscience = new StaticString("NoOmniscience");
}
