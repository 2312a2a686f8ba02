/// <summary>
/// Exposes a symbol as a string.
/// </summary>
public interface ISymbolProvider
{
	string SymbolString { get; }
}
