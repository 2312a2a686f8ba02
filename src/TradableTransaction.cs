using Cyrotor;

/// <summary>
/// One recorded market transaction: who traded what, how much of it, for what price and in which
/// currency, on which turn.
/// </summary>
public class TradableTransaction
{
	public TradableTransaction(int empireIndex, TradableTransactionType tradableTransactionType, StaticString referenceName, int quantity, float price, StaticString currencyName, int turn)
	{
		this.EmpireIndex = empireIndex;
		this.TradableTransactionType = tradableTransactionType;
		this.ReferenceName = referenceName;
		this.Quantity = quantity;
		this.Price = price;
		this.CurrencyName = currencyName;
		this.Turn = turn;
	}

	public int EmpireIndex { get; private set; }

	public TradableTransactionType TradableTransactionType { get; private set; }

	public StaticString ReferenceName { get; private set; }

	public int Quantity { get; private set; }

	public float Price { get; private set; }

	public StaticString CurrencyName { get; private set; }

	public int Turn { get; private set; }
}
