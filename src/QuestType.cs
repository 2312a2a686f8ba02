/// <summary>
/// Four quest kinds; Solo is zero, so it is the default.
/// </summary>
public enum QuestType
{
	Solo,
	Competitive,
	Cooperative,
	Coopetitive
}
