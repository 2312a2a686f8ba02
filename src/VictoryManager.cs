using Cyrotor;

/// <summary>
/// Victory bookkeeping: the sub-category that marks the victory wonders among the constructibles.
/// </summary>
public class VictoryManager
{
	public static readonly StaticString ConstructibleSubCategoryVictoryWonder = "SubCategoryVictoryWonder";
}
