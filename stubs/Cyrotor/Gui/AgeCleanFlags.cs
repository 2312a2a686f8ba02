// Stand-in for the framework's GUI: which visual state a clean resets.
[System.Flags]
public enum AgeCleanFlags
{
	None = 0,
	Color = 1,
	Position = 2,
}
