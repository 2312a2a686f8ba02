/*
 * Presents a recipe as a constructible. Costs, prerequisites, classes and descriptors are read
 * straight from the recipe on every access. Upkeep is fixed at none. The industry cost sums only
 * the system production costs. The effects list appends the recipe's special descriptors when the
 * wrapper was built to show them.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A recipe (an improvement made of ingredients) as a constructible shown in the GUI: costs, prerequisites and
/// effects are the recipe's.
/// </summary>
public class GuiRecipe : GuiWrapper, IGuiConstructible
{
	/// <summary>
	/// The recipe name, cast to string, is the wrapper's name.
	/// </summary>
	public GuiRecipe(Recipe recipe, bool showSpecialEffects) : base((string)recipe.Name)
	{
		this.Recipe = recipe;
		this.ShowSpecialEffects = showSpecialEffects;
	}

	public Recipe Recipe { get; private set; }

	/// <summary>
	/// Whether the effects shown include the recipe's special effects.
	/// </summary>
	public bool ShowSpecialEffects { get; private set; }

	public IConstructible Constructible
	{
		get
		{
			return this.Recipe;
		}
	}

	/// <summary>
	/// Not set by this class; it stays null until assigned from outside.
	/// </summary>
	public Construction Construction { get; set; }

	public override string Category
	{
		get
		{
			return this.Recipe.Category;
		}
	}

	public override string SubCategory
	{
		get
		{
			return this.Recipe.SubCategory;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Recipe";
		}
	}

	public Tags IgnoreContextTags
	{
		get
		{
			return this.Recipe.IgnoreContextTags;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			return this.Recipe.BuyoutCostModifier;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			return this.Recipe.CostReductions;
		}
	}

	public ICost[] Costs
	{
		get
		{
			return this.Recipe.Costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			return this.Recipe.CurrentStocks;
		}
	}

	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.Recipe.Prerequisites;
		}
	}

	public MetaPrerequisite[] MetaPrerequisites
	{
		get
		{
			return this.Recipe.MetaPrerequisites;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.Recipe.DefaultClass;
		}
	}

	public StaticString DefaultClassInQueue
	{
		get
		{
			return this.Recipe.DefaultClassInQueue;
		}
	}

	/// <summary>
	/// A recipe has no upkeep.
	/// </summary>
	public string Upkeep
	{
		get
		{
			return "-";
		}
	}

	public float UpkeepTotalValue
	{
		get
		{
			return 0f;
		}
	}

	public Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			// A new empty dictionary on each read, so changes a caller makes to it are not kept.
			return new Dictionary<StaticString, float>();
		}
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// The recipe's costs are formatted with a multiplier of 1 and no rounding.
		return Gui.FormatCosts(this.Recipe, costResolutionContext, null, null, 1f, null, Gui.Rounding.None);
	}

	/// <summary>
	/// The system production costs, as for any constructible.
	/// </summary>
	public float GetIndustryCost(ICostResolutionContext context)
	{
		float cost = 0f;
		ICost[] costs = this.Recipe.Costs;
		for (int i = 0; costs != null && i < costs.Length; i++)
		{
			// Costs of any other resource are skipped. For example, two system production costs
			// that resolve to 30 and 20 give 50, and a null cost array gives 0.
			if (costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
			{
				cost += DepartmentOfTheTreasury.GetProductionCost(context, costs[i], null);
			}
		}
		return cost;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
	{
		return this.Recipe.GetDescriptorsInQueue();
	}

	/// <summary>
	/// A lazy iterator: ShowSpecialEffects is read when the sequence is enumerated. The special
	/// descriptors always come after the regular ones.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		foreach (SimulationDescriptor descriptor in this.Recipe.GetDescriptors())
		{
			yield return descriptor;
		}
		if (this.ShowSpecialEffects)
		{
			foreach (SimulationDescriptor descriptor in this.Recipe.GetSpecialDescriptors())
			{
				yield return descriptor;
			}
		}
	}
}
