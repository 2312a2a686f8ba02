public enum TradableTransactionType
{
	Buy,
	Buyout,
	Sellout
}
