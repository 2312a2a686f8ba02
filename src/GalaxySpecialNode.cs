/// <summary>
/// Galaxy view of a special node, shown like a star system.
/// </summary>
public class GalaxySpecialNode : GalaxyStarSystem
{
	public SpecialNode SpecialNode
	{
		get
		{
			return base.Node as SpecialNode;
		}
	}
}
