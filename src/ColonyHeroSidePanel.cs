// The game's side panel of the hero governing a colony.
public class ColonyHeroSidePanel : SidePanel
{
	public StarSystemNode StarSystemNode { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
	{
		this.StarSystemNode = starSystemNode;
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public void Unbind()
	{
		this.StarSystemNode = null;
		this.ColonizedStarSystem = null;
	}
}
