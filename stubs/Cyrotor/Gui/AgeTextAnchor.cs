// Stand-in for the framework's GUI: text alignment of a label.
public enum AgeTextAnchor
{
	LowerLeft,
	MiddleCenter,
	MiddleLeft,
	MiddleRight,
	UpperLeft,
	UpperRight,
	UpperCenter,
	LowerCenter,
	LowerRight,
}
