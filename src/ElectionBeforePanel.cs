/// <summary>
/// The first step of an election: the player picks the election action and the politics it favours.
/// </summary>
public class ElectionBeforePanel : ElectionPanel
{
	public ElectionActionDefinition SelectedElectionAction { get; set; }

	public PoliticsDefinition SelectedPolitics { get; set; }

	protected override object[] GetStepResult()
	{
		return new object[]
		{
			this.SelectedElectionAction,
			this.SelectedPolitics
		};
	}
}
