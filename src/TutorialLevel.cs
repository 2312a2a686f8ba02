/// <summary>
/// How much tutorial an empire gets; compared by number with the empire's TutorialLevel property.
/// </summary>
public enum TutorialLevel
{
	None = 0,
	Beginner = 1,
	Advanced = 2
}
