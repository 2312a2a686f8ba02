/// <summary>
/// Shows the instructions of the current cursor mode (e.g. choosing a hacking operation's target);
/// cursors mark it dirty when their instructions change.
/// </summary>
public class UserInstructionsWindow : GuiWindow
{
	public AgePrimitiveLabel InstructionsLabel;

	public string Instructions { get; set; }

	protected override void Refresh()
	{
		base.Refresh();
		if (this.InstructionsLabel != null)
		{
			this.InstructionsLabel.Text = this.Instructions ?? string.Empty;
		}
	}
}
