/*
 * Describes an election action as a database element with its category, prerequisites, costs and
 * buyout modifier. The constructor starts every array empty and gives the category a shared
 * default, so a definition that sets none of these still has usable values.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// An action the senate may take during an election, with its costs and prerequisites.
/// </summary>
public class ElectionActionDefinition : DatatableElement, IPrerequisiteProvider, ICostProvider
{
	public static readonly StaticString ReadOnlyDefaultCategory = new StaticString("ElectionActionDefault");

	public ElectionActionDefinition()
	{
		this.Category = ElectionActionDefinition.ReadOnlyDefaultCategory;
		this.Prerequisites = new Prerequisite[0];
		this.Costs = new ICost[0];
		this.CostReductions = new CostReduction[0];
		this.CurrentStocks = new IStock[0];
		this.BuyoutCostModifier = 0f;
	}

	public StaticString Category { get; set; }

	public ICost[] Costs { get; set; }

	public CostReduction[] CostReductions { get; set; }

	public IStock[] CurrentStocks { get; set; }

	public float BuyoutCostModifier { get; set; }

	public Prerequisite[] Prerequisites { get; set; }

	public static class Tags
	{
		/// <summary>
		/// This is the tag under which the action's prerequisites are checked. ElectionBeforePanel
		/// passes it to PrerequisiteHelper.CheckPrerequisites.
		/// </summary>
		public const string Prerequisite = "Prerequisite";
	}
}
