/// <summary>
/// Dumping method stored in one byte: None or Binary.
/// </summary>
public enum DumpingMethod : byte
{
	None,
	Binary
}
