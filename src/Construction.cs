/*
 * Tracks one constructible element being built for a context, with its costs, cost reductions,
 * per-resource stocks already invested and a lifecycle state. Serialization writes only names,
 * GUIDs and stock amounts; after loading, OnLoadGame must run to rebuild the element, the context
 * and the stock objects from them. Contexts wrapped in CustomSerializableConstructionContext or
 * PlanetCuriosityExpeditionContext also save an inner GUID so both entities can be found again.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// One constructible element being built (or researched) for a context: the stocks already put in,
/// the costs it needs and the state it is in.
/// </summary>
public class Construction : IGameEntity, ICostProvider, ISerializable
{
	/// <summary>
	/// Name and GUIDs read from a save, kept until OnLoadGame resolves them into objects.
	/// </summary>
	private StaticString constructibleElementName;

	private GameEntityGUID contextGUID;

	private GameEntityGUID innerContextGUID;

	/// <summary>
	/// Stock amounts read from a save, matched to Costs by position when loading.
	/// </summary>
	private List<float> savedStocks;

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

	/// <summary>
	/// Leaves element and context null; OnLoadGame rebuilds them only while the context is null.
	/// </summary>
	protected Construction()
	{
		this.AdditionalGUIDs = new GameEntityGUID[0];
		this.Costs = new ICost[0];
		this.CurrentStocks = new IStock[0];
		this.CostReductions = new CostReduction[0];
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

	/// <summary>
	/// True once any stock holds more than 0; null stocks are skipped.
	/// </summary>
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
		// A missing element, such as one not found after loading, also counts as cancelled.
		return this.IsCancelRequested || this.State == Construction.States.Cancelled || this.ConstructibleElement == null;
	}

	public void OnLoad()
	{
		// A saved or default None state is treated as pending.
		if (this.State == Construction.States.None)
		{
			this.State = Construction.States.Pending;
		}
	}

	/// <summary>
	/// A loaded construction finds its element and context again from the names and GUIDs it was
	/// saved with (a planet's colonization and a curiosity's expedition are paid from a system), and
	/// takes back what was put into it.
	/// </summary>
	public void OnLoadGame(Game game)
	{
		// Nothing to do when the context is already set or no element name was saved.
		if (this.ConstructionContext != null || StaticString.IsNullOrEmpty(this.constructibleElementName))
		{
			return;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity context;
		IGameEntity innerContext = null;
		// If the context, or an inner context whose GUID is valid, cannot be found, the
		// construction is left without element and context.
		if (!gameEntityRepositoryService.TryGetValue(this.contextGUID, out context) || (this.innerContextGUID.IsValid && !gameEntityRepositoryService.TryGetValue(this.innerContextGUID, out innerContext)))
		{
			return;
		}
		if (this is PlanetCuriosityExpeditionConstruction)
		{
			// For an expedition the inner GUID is the system and the outer one the curiosity, and
			// the element is looked up among that curiosity's expeditions.
			PlanetCuriosityExpeditionContext expeditionContext = new PlanetCuriosityExpeditionContext(innerContext as ColonizedStarSystem, context as Curiosity);
			this.ConstructionContext = expeditionContext;
			this.ConstructibleElement = DepartmentOfIndustry.FindExpeditionDefinition(expeditionContext.Curiosity, this.constructibleElementName);
		}
		else
		{
			// An inner context means the construction was wrapped; otherwise the outer entity is
			// the context itself. Names not found as constructibles are tried as planet
			// colonizations.
			this.ConstructionContext = (innerContext != null) ? new CustomSerializableConstructionContext(innerContext as IConstructibleContext, context) : context as IConstructibleContext;
			this.ConstructibleElement = DepartmentOfIndustry.FindConstructibleElement(this.constructibleElementName) ?? DepartmentOfIndustry.FindPlanetColonizationConstructible(this.constructibleElementName);
		}
		if (this.ConstructibleElement == null)
		{
			return;
		}
		this.Costs = this.ConstructibleElement.Costs ?? new ICost[0];
		this.CostReductions = this.ConstructibleElement.CostReductions ?? new CostReduction[0];
		// Stocks are rebuilt one per cost, by index: with costs in two resources and saved stocks
		// [30], the first gets 30 and the second 0.
		this.CurrentStocks = new IStock[this.Costs.Length];
		for (int index = 0; index < this.Costs.Length; index++)
		{
			this.CurrentStocks[index] = new ConstructionResourceStock(this.Costs[index].ResourceName, (this.savedStocks != null && index < this.savedStocks.Count) ? this.savedStocks[index] : 0f);
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.State = serializer.SerializeAttribute<Construction.States>("State", this.State);
		this.BuyoutCostModifier = serializer.SerializeAttribute<float>("BuyoutCostModifier", this.BuyoutCostModifier);
		this.IsAlreadyBoughtOut = serializer.SerializeAttribute<bool>("IsAlreadyBoughtOut", this.IsAlreadyBoughtOut);
		this.IsCancelRequested = serializer.SerializeAttribute<bool>("IsCancelRequested", this.IsCancelRequested);
		// When the element or context is still unresolved, the values read earlier are written
		// back, so saving again keeps them.
		this.constructibleElementName = serializer.SerializeAttribute<StaticString>("ConstructibleElement", (this.ConstructibleElement != null) ? this.ConstructibleElement.Name : this.constructibleElementName);
		this.contextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", (this.ConstructionContext != null) ? this.ConstructionContext.GUID : this.contextGUID);
		GameEntityGUID innerContextGUID = this.innerContextGUID;
		// The inner GUID comes from the wrapping context: the wrapped context for a custom one,
		// the star system for an expedition.
		if (this.ConstructionContext is CustomSerializableConstructionContext)
		{
			innerContextGUID = ((CustomSerializableConstructionContext)this.ConstructionContext).Context.GUID;
		}
		else if (this.ConstructionContext is PlanetCuriosityExpeditionContext)
		{
			innerContextGUID = ((PlanetCuriosityExpeditionContext)this.ConstructionContext).ColonizedStarSystem.GUID;
		}
		this.innerContextGUID = serializer.SerializeAttribute<GameEntityGUID>("InnerContextGUID", innerContextGUID);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AdditionalGUIDs = serializer.SerializeElement<GameEntityGUID>("AdditionalGUIDs", this.AdditionalGUIDs, "GUID");
		// Stocks are saved as plain amounts in cost order, with 0 for a null stock.
		this.savedStocks = serializer.SerializeElement<float>("Stocks", new List<float>(Array.ConvertAll(this.CurrentStocks, stock => (stock != null) ? stock.Stock : 0f)), "Stock");
	}
}
