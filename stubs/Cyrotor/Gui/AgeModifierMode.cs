// Stand-in for the framework's GUI animation: whether a modifier animates one value or an array of values.
public enum AgeModifierMode
{
	Single,
	Array,
}
