/*
 * Pairs an improvement with the production cost of its definition, summed over every cost resolved
 * in the given context, and orders such pairs by that cost, then by definition name.
 */
using System;
using Cyrotor;

public partial class ColonizedStarSystem
{
	/// <summary>
	/// An improvement that a bombardment or decay may destroy, with what it cost to build; the
	/// cheapest sorts first.
	/// </summary>
	public class ImprovementWithProductionCost : IComparable<ImprovementWithProductionCost>
	{
		public ImprovementWithProductionCost(Improvement improvement, ICostResolutionContext context, ConstructibleElement improvementDefinition)
		{
			this.Improvement = improvement;
			this.ImprovementDefinitionName = (improvementDefinition != null) ? improvementDefinition.Name : StaticString.Empty;
			this.ProductionCost = 0f;
			// A null definition, or one with no costs, leaves the cost at 0, so the improvement
			// sorts among the cheapest.
			if (improvementDefinition != null && improvementDefinition.Costs != null)
			{
				for (int i = 0; i < improvementDefinition.Costs.Length; i++)
				{
					this.ProductionCost += DepartmentOfTheTreasury.GetProductionCost(context, improvementDefinition.Costs[i]);
				}
			}
		}

		public Improvement Improvement { get; private set; }

		public StaticString ImprovementDefinitionName { get; private set; }

		public float ProductionCost { get; private set; }

		public int CompareTo(ImprovementWithProductionCost other)
		{
			if (other == null)
			{
				// Non-null entries sort before a null one.
				return -1;
			}

			int result = this.ProductionCost.CompareTo(other.ProductionCost);
			// Equal costs fall back to an ordinal name comparison, so the order does not depend on
			// culture.
			if (result == 0)
			{
				result = string.CompareOrdinal(this.ImprovementDefinitionName.ToString(), other.ImprovementDefinitionName.ToString());
			}

			return result;
		}
	}
}
