/*
 * Appends costs to a list that is created on first use, summing plain fixed costs of the same
 * resource and payment mode into one entry. Any other cost is appended as it is.
 */
using System.Collections.Generic;

/// <summary>
/// Builds cost lists where fixed costs of one resource (paid the same way) are summed into one.
/// </summary>
public static class CostHelper
{
	public static void AddCosts(ICost[] costs, ref List<ICost> list)
	{
		if (costs == null)
		{
			return;
		}

		for (int i = 0; i < costs.Length; i++)
		{
			CostHelper.AddCost(costs[i], ref list);
		}
	}

	public static void AddCost(ICost cost, ref List<ICost> list)
	{
		if (cost == null)
		{
			return;
		}

		// The list is created only when a non-null cost arrives, so passing only null costs leaves
		// a null list null.
		if (list == null)
		{
			list = new List<ICost>();
		}

		ConstructionCost fixedCost = cost as ConstructionCost;
		if (fixedCost != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				ConstructionCost listed = list[i] as ConstructionCost;
				// Exact type checks keep subclasses of ConstructionCost apart, so only plain fixed
				// costs merge; 10 of a resource then 5 of the same resource with equal Instant
				// flags become one entry of 15.
				if (listed != null && listed.GetType() == typeof(ConstructionCost) && fixedCost.GetType() == typeof(ConstructionCost) && listed.ResourceName == fixedCost.ResourceName && listed.Instant == fixedCost.Instant && listed.InstantOnCompletion == fixedCost.InstantOnCompletion)
				{
					// The entry is replaced with a new cost, so the listed cost object itself is
					// not changed.
					list[i] = new ConstructionCost(listed.ResourceName, listed.Value + fixedCost.Value, listed.Instant, listed.InstantOnCompletion);
					return;
				}
			}
		}

		list.Add(cost);
	}
}
