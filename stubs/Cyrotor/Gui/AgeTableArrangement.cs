// Stand-in for the framework's GUI: how a table places its items.
public enum AgeTableArrangement
{
	ContainerAndContainer,
	ContainerAndItem,
	MiddleCenter,
	MiddleLeft,
}
