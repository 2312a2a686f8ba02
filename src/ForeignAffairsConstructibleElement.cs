/// <summary>
/// A constructible of the foreign affairs department (the diplomatic terms).
/// </summary>
public class ForeignAffairsConstructibleElement : ConstructibleElement
{
}
