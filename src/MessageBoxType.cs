/// <summary>
/// Kinds of message box: warning, important, informative, and a second warning kind.
/// </summary>
public enum MessageBoxType
{
	WARNING,
	IMPORTANT,
	INFORMATIVE,
	WARNINGWITHG2G
}
