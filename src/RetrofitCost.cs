using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// What retrofitting ships costs in one resource: a fixed amount, paid at once.
/// </summary>
public class RetrofitCost : ICost
{
	public RetrofitCost(StaticString resourceName, float value)
	{
		this.ResourceName = resourceName;
		this.Value = value;
	}

	public StaticString ResourceName { get; private set; }

	public float Value { get; private set; }

	public bool Instant
	{
		get
		{
			return true;
		}
	}

	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Adds the costs to the list, summing the amounts of a resource already in it.
	/// </summary>
	public static void Combine(ref List<RetrofitCost> costs, List<RetrofitCost> costsToAdd)
	{
		if (costs == null)
		{
			costs = new List<RetrofitCost>();
		}

		if (costsToAdd == null)
		{
			return;
		}

		for (int index = 0; index < costsToAdd.Count; index++)
		{
			RetrofitCost costToAdd = costsToAdd[index];
			RetrofitCost cost = costs.Find((RetrofitCost match) => match.ResourceName == costToAdd.ResourceName);
			if (cost != null)
			{
				cost.Value += costToAdd.Value;
			}
			else
			{
				costs.Add(new RetrofitCost(costToAdd.ResourceName, costToAdd.Value));
			}
		}
	}

	public float GetValue(InterpreterContext context = null)
	{
		return this.Value;
	}

	public override string ToString()
	{
		return string.Format("{0} {1}", this.Value, this.ResourceName);
	}
}
