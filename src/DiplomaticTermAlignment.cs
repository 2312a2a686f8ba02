/// <summary>
/// Which way a diplomatic term leans for its receiver; each value other than Neutral has a GUI
/// element named "Alignment" + value.
/// </summary>
public enum DiplomaticTermAlignment
{
	Neutral,
	Positive,
	Negative
}
