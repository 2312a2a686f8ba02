// Stand-in for the framework's GUI: easing of a modifier.
public enum AgeInterpolationMode
{
	Linear,
	EaseIn,
	EaseOut,
	FastOut,
	Custom,
}
