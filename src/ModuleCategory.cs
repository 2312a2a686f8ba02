/// <summary>
/// Module categories, with COUNT last so its value, six, equals the number of categories before it.
/// </summary>
public enum ModuleCategory
{
	Weapon,
	Defense,
	Support,
	Bridge,
	Destruction,
	Squadron,
	COUNT
}
