/// <summary>
/// How a value field shows its value: as it is, or as a percentage.
/// </summary>
public enum ValueModeEnum
{
	Value,
	Percent
}
