// Stand-in for the framework's GUI: the pivot corner of a transform.
public enum AgePivotMode
{
	TopLeft,
	TopRight,
}
