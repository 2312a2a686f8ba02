/// <summary>
/// Pairs a chosen election action with the politics it targets; both are fixed at construction,
/// while OutcomeResult can be set later.
/// </summary>
public class ElectionActionInfo
{
	public ElectionActionInfo(ElectionActionDefinition selectedAction, PoliticsDefinition selectedPolitics)
	{
		this.SelectedAction = selectedAction;
		this.SelectedPolitics = selectedPolitics;
	}
	public ElectionActionDefinition SelectedAction
	{
		get;
		private set;
	}
	public PoliticsDefinition SelectedPolitics
	{
		get;
		private set;
	}
	public ElectionActionOutcome.OutcomeResult OutcomeResult
	{
		get;
		set;
	}
}
