/// <summary>
/// Declares no members, so implementing it adds nothing a type must provide.
/// </summary>
public interface IRangeEfficiencyProvider
{
}
