/// <summary>
/// Shows a star system resource improvement definition with a resource description that can embed
/// the symbol of the population a given colonized system would lose first. The constructor caches
/// the raw description from the GUI element, and ResourcesToString localizes it on each read, using
/// ColonizedStarSystem when that has been set.
/// </summary>
public class GuiStarSystemResourceImprovement : GuiConstructibleElement, IResourcesProvider
{
	public GuiStarSystemResourceImprovement(StarSystemResourceImprovementDefinition improvementDefinition) : base(improvementDefinition)
	{
		StarSystemResourceImprovementGuiElement starSystemImprovementGuiElement = this.guiElement as StarSystemResourceImprovementGuiElement;
		Gui.AssertNotNull(starSystemImprovementGuiElement);

		this.resourcesToString = starSystemImprovementGuiElement.ResourcesDescription;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public string ResourcesToString
	{
		get
		{
			StarSystemResourceImprovementGuiElement starSystemImprovementGuiElement = this.guiElement as StarSystemResourceImprovementGuiElement;
			// When the description has a variable population symbol, that symbol is filled in. It
			// falls back to the generic population tag if no system, no population or no
			// population GUI definition is found.
			if (starSystemImprovementGuiElement.HasVariablePopulationSymbol)
			{
				string populationSymbolString = "[population]";
				if (this.ColonizedStarSystem != null)
				{
					Population population = this.ColonizedStarSystem.GetPopulationToRemoveFirst();
					if (population != null)
					{
						GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(population.AffinityName);
						if (guiPopulationDefinition != null)
						{
							populationSymbolString = guiPopulationDefinition.SymbolString;
						}
					}
				}
				return Gui.Localize(this.resourcesToString, populationSymbolString);
			}
			return Gui.Localize(this.resourcesToString);
		}
	}

	private string resourcesToString;
}
