/// <summary>
/// Wraps an election action definition for the GUI.
/// </summary>
public class GuiElectionAction : GuiWrapper
{
	public GuiElectionAction(ElectionActionDefinition electionActionDefinition) : base((string)electionActionDefinition.Name)
	{
		this.ElectionActionDefinition = electionActionDefinition;
	}

	public ElectionActionDefinition ElectionActionDefinition { get; private set; }
}
