/// <summary>
/// One resource sector of the circular resource output display: its arc, the radial line at its
/// middle and the group of its labels.
/// </summary>
public class FidsiCircularDuplet : GuiBehaviour
{
	public AgePrimitiveArc Arc;

	public AgePrimitiveLineRadial Line;

	public AgeTransform DupletGroup;
}
