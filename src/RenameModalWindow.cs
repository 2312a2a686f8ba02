/// <summary>
/// Asks the player for a new name: every edit is checked by the caller, and the accepted name is handed
/// back when validated.
/// </summary>
public class RenameModalWindow : GuiWindow
{
	private RenameInputChanged onInputChanged;

	private RenameInputValidated onValidated;

	public delegate bool RenameInputChanged(string previousName, string newName, ref string failureDescription);

	public delegate void RenameInputValidated(string newName);

	public string Message { get; private set; }

	public string CurrentName { get; private set; }

	public int MaxChars { get; private set; }

	public string FailureDescription { get; private set; }

	public void Bind(string message, string originalName, int maxChars, RenameInputChanged onInputChanged, RenameInputValidated onValidated)
	{
		this.Message = message;
		this.CurrentName = originalName;
		this.MaxChars = maxChars;
		this.onInputChanged = onInputChanged;
		this.onValidated = onValidated;
		this.FailureDescription = null;
	}

	/// <summary>
	/// The name is cut to MaxChars, then kept only if the caller accepts it.
	/// </summary>
	public bool ChangeInput(string newName)
	{
		if (newName != null && this.MaxChars > 0 && newName.Length > this.MaxChars)
		{
			newName = newName.Substring(0, this.MaxChars);
		}
		string failureDescription = null;
		if (this.onInputChanged != null && !this.onInputChanged(this.CurrentName, newName, ref failureDescription))
		{
			this.FailureDescription = failureDescription;
			return false;
		}
		this.FailureDescription = null;
		this.CurrentName = newName;
		return true;
	}

	public void Validate()
	{
		if (this.FailureDescription == null && this.onValidated != null)
		{
			this.onValidated(this.CurrentName);
		}
	}
}
