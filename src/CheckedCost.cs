/*
 * Collects cost amounts keyed by location and resource name, then adds them to base costs or turns
 * them into instant construction costs.
 */
using System.Collections.Generic;
using Cyrotor;

public class CheckedCost
{
    public CheckedCost(Cyrotor.Unity.Simulation.SimulationObject location, Cyrotor.StaticString resourceName, float value)
    {
        this.Location = location;
        this.ResourceName = resourceName;
        this.Value = value;
    }

    public Cyrotor.Unity.Simulation.SimulationObject Location { get; private set; }

    public Cyrotor.StaticString ResourceName { get; private set; }

    public float Value { get; set; }

    /// <summary>
    /// A matching entry takes the value, otherwise a new entry is added. For example, adding 5 and
    /// then 3 money for one location leaves one entry of 8. A null list makes this do nothing.
    /// </summary>
    public static void Add(Cyrotor.Unity.Simulation.SimulationObject location, StaticString resourceName, float value, List<CheckedCost> checkedCosts)
    {
        if (checkedCosts == null)
            return;
        for (int i = 0; i < checkedCosts.Count; i++)
        {
            if (checkedCosts[i].Location == location && checkedCosts[i].ResourceName == resourceName)
            {
                checkedCosts[i].Value += value;
                return;
            }
        }
        checkedCosts.Add(new CheckedCost(location, resourceName, value));
    }

    /// <summary>
    /// Returns baseCost plus the value of the first matching entry; with that entry of 8 and a base
    /// of 10 it gives 18. A null list or no match gives 10.
    /// </summary>
    public static float Combine(Cyrotor.Unity.Simulation.SimulationObject location, StaticString resourceName, float baseCost, List<CheckedCost> checkedCosts)
    {
        if (checkedCosts == null)
            return baseCost;
        for (int i = 0; i < checkedCosts.Count; i++)
        {
            if (checkedCosts[i].Location == location && checkedCosts[i].ResourceName == resourceName)
                return baseCost + checkedCosts[i].Value;
        }
        return baseCost;
    }

    public static ICost[] ToICostArray(List<CheckedCost> costs)
    {
        ICost[] constructionCosts = new ICost[costs.Count];
        for (int i = 0; i < constructionCosts.Length; i++)
        {
            CheckedCost checkedCost = costs[i];
            // Locations are dropped, and each entry becomes an instant cost that is not instant on
            // completion.
            constructionCosts[i] = new ConstructionCost(checkedCost.ResourceName, checkedCost.Value, true, false);
        }
        return constructionCosts;
    }
}
