/*
 * Shows a population transform improvement definition as a constructible. It extends the base cost
 * string with the number of population units the transform uses and a symbol for their source.
 */
using Cyrotor;

public class GuiStarSystemPopulationTransformImprovementDefinition : GuiConstructibleElement
{
	public GuiStarSystemPopulationTransformImprovementDefinition(StarSystemPopulationTransformImprovementDefinition improvement) : base(improvement)
	{
	}

	public StarSystemPopulationTransformImprovementDefinition PopulationTransformImprovementDefinition
	{
		get
		{
			return base.Constructible as StarSystemPopulationTransformImprovementDefinition;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "StarSystemResourceConstructible";
		}
	}

	public override string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		string costString = base.GetFinalCostsString(costResolutionContext);
		StarSystemPopulationTransformImprovementDefinition populationTransform = this.PopulationTransformImprovementDefinition;
		StaticString populationProductionSource = populationTransform.PopulationSource;
		int populationProducedCount = populationTransform.PopulationToTransformCount;
		// If the count is zero or negative, or the source is empty or None, nothing is added and
		// the base cost string is returned unchanged.
		if (populationProducedCount <= 0 || StaticString.IsNullOrEmpty(populationProductionSource) || populationProductionSource == StarSystemPopulationTransformImprovementDefinition.None)
		{
			return costString;
		}
		// A space separates the population part from any base costs. For example, base "X" with a
		// count of 2 from an unmatched source gives "X 2 [population]", while an empty base gives
		// "2 [population]".
		if (!string.IsNullOrEmpty(costString))
		{
			costString += " ";
		}
		if (populationProductionSource == StarSystemPopulationTransformImprovementDefinition.PopulationMajor)
		{
			return costString + string.Format("{0} {1}", populationProducedCount, Gui.GetSymbolString(Gui.PlayerEmpire.Faction.MajorPopulationAffinity.Affinity, false, false));
		}
		// A source whose name starts with the Affinity prefix is used as its own symbol key. Any
		// other source falls back to the generic population tag.
		if (populationProductionSource.ToString().StartsWith(StarSystemPopulationTransformImprovementDefinition.Affinity))
		{
			return costString + string.Format("{0} {1}", populationProducedCount, Gui.GetSymbolString(populationProductionSource, false, false));
		}
		return costString + string.Format("{0} [population]", populationProducedCount);
	}
}
