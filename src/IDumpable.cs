using System.Text;

/// <summary>
/// A service whose state can be written out for diagnostics, as text or as bytes.
/// </summary>
public interface IDumpable
{
	void DumpAsText(StringBuilder content, string indent = "");

	byte[] DumpAsBytes();
}
