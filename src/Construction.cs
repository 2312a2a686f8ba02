using System;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// One constructible element being built (or researched) for a context: the stocks already put in,
/// the costs it needs and the state it is in.
/// </summary>
public class Construction : IGameEntity, ICostProvider
{
	public Construction(GameEntityGUID guid, ConstructibleElement constructibleElement, IConstructibleContext constructionContext, params GameEntityGUID[] additionalGUIDs)
	{
		this.GUID = guid;
		this.ConstructibleElement = constructibleElement;
		this.ConstructionContext = constructionContext;
		this.AdditionalGUIDs = additionalGUIDs ?? new GameEntityGUID[0];
		this.State = Construction.States.Pending;
		this.Costs = new ICost[0];
		this.CurrentStocks = new IStock[0];
		this.CostReductions = new CostReduction[0];
		this.BuyoutCostModifier = 0f;
	}

	public enum States
	{
		None,
		Pending,
		InProgress,
		Completed,
		Cancelled
	}

	public GameEntityGUID GUID { get; private set; }

	public ConstructibleElement ConstructibleElement { get; private set; }

	public IConstructibleContext ConstructionContext { get; private set; }

	public GameEntityGUID[] AdditionalGUIDs { get; private set; }

	public Construction.States State { get; set; }

	public ICost[] Costs { get; set; }

	public IStock[] CurrentStocks { get; set; }

	public CostReduction[] CostReductions { get; set; }

	public float BuyoutCostModifier { get; set; }

	public bool IsAlreadyBoughtOut { get; set; }

	public bool IsAlreadyInvested
	{
		get
		{
			for (int index = 0; index < this.CurrentStocks.Length; index++)
			{
				if (this.CurrentStocks[index] != null && this.CurrentStocks[index].Stock > 0f)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool IsCancelRequested { get; set; }

	/// <summary>
	/// True when the construction is to be dropped (cancel requested, or it can no longer finish).
	/// </summary>
	public bool WillBeCancelled()
	{
		return this.IsCancelRequested || this.State == Construction.States.Cancelled || this.ConstructibleElement == null;
	}

	public void OnLoad()
	{
		if (this.State == Construction.States.None)
		{
			this.State = Construction.States.Pending;
		}
	}

	public void OnLoadGame(Game game)
	{
	}
}
