/// <summary>
/// Wraps a population definition (and, where a count is shown, how many of it) for the GUI.
/// </summary>
public class GuiPopulationDefinition : GuiWrapper, IGuiPopulationRelated
{
	public GuiPopulationDefinition(PopulationDefinition definition, int count = 0) : base((string)definition.Name)
	{
		this.Definition = definition;
		this.Count = count;
	}

	public PopulationDefinition Definition { get; private set; }

	public int Count { get; private set; }

	public string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true)
	{
		if (!iconPrefix || string.IsNullOrEmpty(this.SymbolString))
		{
			return this.Title;
		}

		return this.SymbolString + (trailingSpace ? " " : string.Empty) + this.Title;
	}

	public int GetCount()
	{
		return this.Count;
	}
}
