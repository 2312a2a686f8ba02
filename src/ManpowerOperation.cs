#region

using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Base for a manpower operation that can be serialized with Pack and Unpack, checked, priced and
/// applied to an empire.
/// </summary>
public abstract class ManpowerOperation
{
    /// <summary>
    /// Permanently assigned id for a manpower operation.
    /// </summary>
    public abstract int OperationId { get; }

    // What should be paid for the operation
    public abstract ConstructionResourceStock[] Cost { get; }

    public abstract void Pack(BinaryWriter writer);

    public abstract void Unpack(BinaryReader reader);

    /// <summary>
    /// Validity check of the operation for the given empire.
    /// </summary>
    public abstract bool CheckValidity(Empire empire);

    /// <summary>
    /// Computation of the cost
    /// </summary>
    public abstract void ComputeCost(Empire empire, bool overwrite = false);

    public abstract void ApplyEffect(Empire empire);

    /// <summary>
    /// Create estimate for cost of multiple operations.
    /// </summary>
    public static ConstructionResourceStock[] AggregateCosts(IEnumerable<ManpowerOperation> operations)
    {
        // Sums the costs per resource across all operations. Example: 5 and 3 of the same resource
        // give one stock of 8. An empty input gives an empty array.
        Dictionary<StaticString, float> res = new Dictionary<StaticString, float>();
        foreach (ManpowerOperation operation in operations)
        {
            foreach (ConstructionResourceStock cost in operation.Cost)
            {
                StaticString propName = cost.PropertyName;
                if (!res.ContainsKey(propName))
                {
                    res.Add(propName, 0);
                }

                res[propName] += cost.Stock;
            }
        }

        // The result is in dictionary enumeration order, not the order the costs came in.
        ConstructionResourceStock[] stocks = new ConstructionResourceStock[res.Count];
        int index = 0;
        foreach (var kv in res)
        {
            stocks[index] = new ConstructionResourceStock(kv.Key, kv.Value);
            index++;
        }

        return stocks;
    }

    /// <summary>
    /// Pays the cost of the operation from the empire's resources.
    /// </summary>
    public void ApplyCost(Empire empire)
    {
        DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        bool valid = true;
        // Each resource is attempted even after an earlier one fails, because &= does not
        // short-circuit. A failure is reported only through the assert and is not rolled back.
        foreach (ConstructionResourceStock cost in this.Cost)
        {
            valid &= treasury.TryTransferResources(empire.SimulationObject, cost.PropertyName, -cost.Stock);
        }

        Game.Assert(valid, "Could not afford paying for {0}", this.GetType().ToString());
    }

    public virtual void PrintMe()
    {
    }
}
