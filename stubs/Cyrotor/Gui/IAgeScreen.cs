// Stand-in for the framework's GUI: a screen is the root transform that its windows live under.
public interface IAgeScreen
{
	AgeTransform Root
	{
		get;
	}
}
