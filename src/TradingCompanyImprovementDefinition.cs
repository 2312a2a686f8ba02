/*
 * Defines a trading company improvement loaded from XML. Costs and prerequisites are polymorphic
 * arrays whose element name picks the concrete type, and they are exposed unchanged through the
 * cost and prerequisite provider members. The property name attribute is kept as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// An upgrade bought for a trading company: it costs resources, has prerequisites on the company,
/// and raises one property of the company.
/// </summary>
public class TradingCompanyImprovementDefinition : DatatableElement, ICostProvider, IPrerequisiteProvider
{
	/// <summary>
	/// Cost and CustomCost elements fill one array in document order, as ConstructionCost or
	/// CustomConstructionCost.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public ICost[] XmlSerializableCosts { get; protected set; }

	/// <summary>
	/// Fixed values: the buyout modifier is positive infinity, and the reductions and stocks below
	/// are null whatever the XML holds.
	/// </summary>
	[XmlIgnore]
	public float BuyoutCostModifier
	{
		get
		{
			return float.PositiveInfinity;
		}
	}

	[XmlIgnore]
	public CostReduction[] CostReductions
	{
		get
		{
			return null;
		}
	}

	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	[XmlIgnore]
	public ICost[] Costs
	{
		get
		{
			return this.XmlSerializableCosts;
		}
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	[XmlAttribute("PropertyName")]
	public string XmlSerializablePropertyName
	{
		get
		{
			return (this.PropertyName == null) ? null : this.PropertyName.ToString();
		}

		set
		{
			this.PropertyName = (value == null) ? null : new StaticString(value);
		}
	}

	/// <summary>
	/// The company property the improvement raises.
	/// </summary>
	[XmlIgnore]
	public StaticString PropertyName { get; private set; }
}
