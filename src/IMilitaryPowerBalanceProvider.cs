/// <summary>
/// An empty marker interface: implementing it is all it asks of a type.
/// </summary>
public interface IMilitaryPowerBalanceProvider
{
}
