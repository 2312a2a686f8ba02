/*
 * Groups one or more market transactions into one display row, or acts as a bare turn counter when
 * built from a turn number alone. More transactions join through Merge. Quantity and price are
 * summed over the group, while type, currency and reference name come from the first entry, and
 * Message combines them into a localized sentence.
 */
using System.Collections.Generic;

using Cyrotor;

using UnityEngine;

public class GuiTradableTransaction : GuiWrapper
{
	private List<TradableTransaction> tradableTransactions = new List<TradableTransaction>();

	public GuiTradableTransaction(TradableTransaction tradableTransaction, bool isAnonymous) : base(tradableTransaction.ReferenceName)
	{
		this.tradableTransactions.Add(tradableTransaction);
		this.GuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(Gui.Game.Empires[tradableTransaction.EmpireIndex]);
		Gui.AssertNotNull(this.GuiEmpire);
		// Turns are shown one-based: a transaction made on turn 0 displays as 1.
		this.Turn = tradableTransaction.Turn + 1;
		this.IsAnonymous = isAnonymous;
		// Anonymous rows hide the leader's name behind a localized placeholder.
		this.BuyersName = (this.IsAnonymous ? Gui.Localize("%MarketplaceScreenAnonymousTitle") : this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
	}

	public GuiTradableTransaction(int turn) : base("TransactionTurnCounter")
	{
		// This row has no transactions and no empire, so GuiEmpire is null and the group
		// properties fall back to their defaults.
		this.Turn = turn + 1;
	}

	public int Turn
	{
		get;
		private set;
	}

	public GuiEmpire GuiEmpire
	{
		get;
		set;
	}

	public List<TradableTransaction> TradableTransactions
	{
		get { return this.tradableTransactions; }
	}

	public bool IsAnonymous
	{
		get;
		private set;
	}

	public TradableTransactionType TransactionType
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].TradableTransactionType;
			}

			// Buyout is the fallback for an empty group, such as a turn counter.
			return TradableTransactionType.Buyout;
		}
	}

	public string BuyersName
	{
		get;
		private set;
	}

	public string CurrencyName
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].CurrencyName;
			}

			return string.Empty;
		}
	}

	public float TotalQuantity
	{
		get
		{
			float totalQuantity = 0f;
			for (int i = 0; i < this.tradableTransactions.Count; i++)
			{
				totalQuantity += this.tradableTransactions[i].Quantity;
			}

			return totalQuantity;
		}
	}

	public float TotalPrice
	{
		get
		{
			float totalPrice = 0f;
			for (int i = 0; i < this.tradableTransactions.Count; i++)
			{
				totalPrice += this.tradableTransactions[i].Price;
			}

			return totalPrice;
		}
	}

	public string Message
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				// The key embeds the type name, e.g. Buyout selects
				// %MarketplaceScreenTransactionBuyoutTitle.
				return Gui.Localize("%MarketplaceScreenTransaction" + this.TransactionType.ToString() + "Title", new object[]
				{
					this.BuyersName,
					this.TotalQuantity.ToString(),
					this.TradableTitle,
					Gui.GetSymbolString(this.CurrencyName, true, false),
					Gui.FormatAmount(this.TotalPrice, true, false, false)
				});
			}

			return string.Empty;
		}
	}

	public string TradableTitle
	{
		get
		{
			// Falls back to the first transaction's reference name when there is no localized
			// title.
			if (string.IsNullOrEmpty(this.Title) && this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].ReferenceName;
			}

			return this.Title;
		}
	}

	// Methods

	public void Merge(TradableTransaction tradableTransaction)
	{
		this.tradableTransactions.Add(tradableTransaction);
	}
}
