/// <summary>
/// One row of a political opinion list: the politics' title.
/// </summary>
public class PoliticalOpinionLine : GuiBehaviour
{
	public AgePrimitiveLabel Value;
}
