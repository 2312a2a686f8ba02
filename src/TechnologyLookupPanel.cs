// The game's panel to look up a technology among the items of the technology screen.
using System.Collections.Generic;

public class TechnologyLookupPanel : GuiPanel
{
	private readonly List<TechnologyItem2> technologyItems = new List<TechnologyItem2>();

	public IList<TechnologyItem2> TechnologyItems
	{
		get
		{
			return this.technologyItems;
		}
	}

	public void BindTechnology(TechnologyItem2 technologyItem)
	{
		this.technologyItems.Add(technologyItem);
	}

	public void UnbindTechnologies()
	{
		this.technologyItems.Clear();
	}
}
