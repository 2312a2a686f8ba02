/// <summary>
/// Buy is an alias of Buyout, so both have the value zero.
/// </summary>
public enum TradableTransactionType
{
	Buyout,
	Buy = Buyout,
	Sellout
}
