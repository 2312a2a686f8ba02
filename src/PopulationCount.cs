/*
 * Shows one affinity with a number: a battle report's count, or 1 for a given population and 0 for
 * none.
 */
using Cyrotor;

/// <summary>
/// A line showing a number of people of one affinity (killed, conscripted, captured...).
/// </summary>
public class PopulationCount : GuiBehaviour
{
	public AgePrimitiveLabel Count;

	public AgePrimitiveImage Background;

	public AgePrimitiveImage Symbol;

	public AgeTransform Corners;

	public AgeTooltip Tooltip;

	public StaticString Affinity { get; private set; }

	public int Value { get; private set; }

	public void Bind(GroundBattleBattleReportPopulationCount populationCount)
	{
		this.Affinity = populationCount.Affinity;
		this.SetValue(populationCount.Count);
	}

	public void Bind(Population population)
	{
		this.Affinity = (population != null) ? population.Affinity : StaticString.Empty;
		this.SetValue((population != null) ? 1 : 0);
	}

	private void SetValue(int value)
	{
		this.Value = value;
		// Value is stored even when no label is wired, so callers can still read it.
		if (this.Count != null)
		{
			this.Count.Text = value.ToString();
		}
	}
}
