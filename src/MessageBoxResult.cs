/// <summary>
/// Result of a message box: none, ok, cancel or alternative.
/// </summary>
public enum MessageBoxResult
{
	None,
	Ok,
	Cancel,
	Alternative
}
