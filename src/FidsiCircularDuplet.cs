/// <summary>
/// One resource sector of the circular resource output display: its arc and its line.
/// </summary>
public class FidsiCircularDuplet : GuiBehaviour
{
	public AgePrimitiveArc Arc;

	public AgePrimitiveLine Line;
}
