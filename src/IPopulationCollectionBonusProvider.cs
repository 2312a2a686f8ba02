/// <summary>
/// Gives the threshold items of a population collection bonus trait.
/// </summary>
public interface IPopulationCollectionBonusProvider
{
	PopulationCollectionBonusTrait.Item[] ThresholdItems { get; }
}
