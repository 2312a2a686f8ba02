using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Something an empire can build or research: its category, costs, prerequisites, the
/// descriptors it gives once built (and while queued) and the contexts it can be built on.
/// </summary>
public class ConstructibleElement : UnlockDatatableElement, IConstructible, ICategoryProvider, ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("Constructible");

	public ConstructibleElement()
	{
		this.BuyoutCostModifier = 0f;
		this.Costs = new ICost[0];
		this.CostReductions = new CostReduction[0];
		this.CurrentStocks = new IStock[0];
		this.Descriptors = new SimulationDescriptor[0];
		this.DescriptorsInQueue = new SimulationDescriptor[0];
		this.Prerequisites = new Prerequisite[0];
		this.MetaPrerequisites = new MetaPrerequisite[0];
		this.PopulationEventDefinitions = new PopulationEventDefinition[0];
		this.Tags = new Tags();
	}

	public StaticString Category { get; set; }

	public StaticString SubCategory { get; set; }

	public StaticString DefaultClass { get; protected set; }

	public StaticString DefaultClassInQueue { get; protected set; }

	public bool ConsumeResourceSurplus { get; set; }

	public float BuyoutCostModifier { get; set; }

	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	public ICost[] Costs { get; set; }

	public CostReduction[] CostReductions { get; set; }

	public IStock[] CurrentStocks { get; set; }

	public SimulationDescriptor[] Descriptors { get; set; }

	/// <summary>
	/// Descriptors given to the context while the element waits in its construction queue.
	/// </summary>
	public SimulationDescriptor[] DescriptorsInQueue { get; set; }

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	public MetaPrerequisite[] MetaPrerequisites { get; set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; set; }

	public Tags Tags { get; set; }

	public virtual Tags IgnoreContextTags
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// How many extra entity GUIDs a construction of this element reserves (for what it spawns).
	/// </summary>
	public virtual int AdditionalGUIDsCount
	{
		get
		{
			return 0;
		}
	}

	public virtual bool CanBeFastForwarded
	{
		get
		{
			return true;
		}
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			if (this.Descriptors[index] != null)
			{
				yield return this.Descriptors[index];
			}
		}
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
	{
		for (int index = 0; index < this.DescriptorsInQueue.Length; index++)
		{
			if (this.DescriptorsInQueue[index] != null)
			{
				yield return this.DescriptorsInQueue[index];
			}
		}
	}

	/// <summary>
	/// Whether the empire can build the element on the context; subclasses add their own rules.
	/// </summary>
	public virtual bool IsAvailableOnContext(Empire empire, IGameEntity context)
	{
		return empire != null && !empire.HasBeenEliminated;
	}
}
