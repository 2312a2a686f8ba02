/*
 * Describes one recipe ingredient read from XML: its costs in two element forms, a resource
 * reference, effect descriptor references, a category, and AI and supervisor gains. Costs, effect
 * descriptors and the resource are resolved on first read and then kept in fields.
 * PostDeserialization replaces missing cost and descriptor arrays with empty ones, so that loops
 * such as Recipe.Costs and GetCostInMainResource can run over them. GetCostInMainResource prices
 * the first cost whose resource matches the ingredient's own resource.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class RecipeIngredientDefinition : DatatableElement, IDescriptorEffectProvider, ICostProvider, ICategoryProvider, IAIGainProvider
{
	public static readonly Cyrotor.StaticString DefaultClassReadOnly = "ClassColonizedStarSystem";

	private Cyrotor.Unity.Simulation.SimulationDescriptor[] effectDescriptors;

	private ResourceDefinition resource;

	private ICost[] costs;

	[XmlElement("AIGain")]
	public AIGain[] AIGains
	{
		get;
		private set;
	}

	[XmlElement("SupervisorGain")]
	public SupervisorGain[] SupervisorGains
	{
		get;
		private set;
	}

	public ICost[] Costs
	{
		get
		{
			if (this.costs == null)
			{
				// This caches the XML array itself. If that array is still null, the field stays
				// null and the next read tries again.
				this.costs = this.XmlSerializableCosts;
			}
			return this.costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			return null;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			return 0f;
		}
	}

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return RecipeIngredientDefinition.DefaultClassReadOnly;
		}
	}

	[XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] EffectDescriptors
	{
		get
		{
			if (this.effectDescriptors == null)
			{
				// The backing field is passed by ref for the helper to fill. The null check means
				// resolution is attempted again only while the field is still null.
				Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors);
			}
			return this.effectDescriptors;
		}
	}

	[XmlIgnore]
	public ResourceDefinition Resource
	{
		get
		{
			if (this.resource == null)
			{
				// Resolves the named reference into a ResourceDefinition stored in the backing
				// field. The null check means it is resolved again only while the field is still
				// null.
				Cyrotor.Unity.Xml.XmlNamedReference.GetInstanceFromXmlReference<ResourceDefinition>(this.XmlSerializableResourceReference, ref this.resource);
			}
			return this.resource;
		}
	}

	[XmlElement(Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference), ElementName = "ResourceReference")]
	public Cyrotor.Unity.Xml.XmlNamedReference XmlSerializableResourceReference
	{
		get;
		private set;
	}

	/// <summary>
	/// Both element names land in one array. Entries read as RecipeCustomCost later get the
	/// recipe's slot index substituted inside Recipe.Costs.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(RecipeIngredientCost), ElementName = "RecipeCustomCost")]
	public ICost[] XmlSerializableCosts
	{
		get;
		private set;
	}

	[XmlElement(Type = typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
	{
		get;
		private set;
	}

	[XmlIgnore]
	public Cyrotor.StaticString Category
	{
		get;
		private set;
	}

	[XmlIgnore]
	public Cyrotor.StaticString SubCategory
	{
		get
		{
			// An empty string is returned, converted to a StaticString, rather than a null value.
			return string.Empty;
		}
	}

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	public RecipeIngredientDefinition()
	{
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		return this.EffectDescriptors;
	}

	public float GetCostInMainResource(ICostResolutionContext context, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables)
	{
		for (int i = 0; i < this.Costs.Length; i++)
		{
			// For example, with a resource named R and costs [X, R], the second cost is priced
			// through GetProductionCostWithBonus. If no cost matches, the result is 0.
			if (this.Costs[i].ResourceName == this.Resource.Name)
			{
				return DepartmentOfTheTreasury.GetProductionCostWithBonus(context, this, this.Costs[i], interpreterVariables);
			}
		}
		return 0f;
	}

	public string GetLocalizeName()
	{
		Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Gui.GuiElement> database = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Gui.GuiElement>(false);
		Cyrotor.Unity.Gui.GuiElement guiElement;
		string result;
		// The ingredient's Name is used as the GUI element key. The localized title is returned,
		// or an empty string when there is no such element.
		if (database.TryGetValue(this.Name, out guiElement))
		{
			result = Gui.Localize(guiElement.Title);
		}
		else
		{
			result = string.Empty;
		}
		return result;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Defaults are applied after the base post-processing, and only for arrays the XML left
		// null.
		if (this.XmlSerializableCosts == null)
		{
			this.XmlSerializableCosts = new ICost[0];
		}
		if (this.XmlSerializableEffectDescriptorReferences == null)
		{
			this.XmlSerializableEffectDescriptorReferences = new Cyrotor.Unity.Simulation.SimulationDescriptorReference[0];
		}
	}
}
