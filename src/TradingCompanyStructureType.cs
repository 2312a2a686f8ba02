/// <summary>
/// A trading company structure is either its headquarters or a subsidiary.
/// </summary>
public enum TradingCompanyStructureType
{
	Headquarters,
	Subsidiary
}
