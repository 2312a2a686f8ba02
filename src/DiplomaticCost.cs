using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A fixed amount of one resource, read from the term definition, paid by the empire which provides
/// the term.
/// </summary>
public class DiplomaticCost : IDiplomaticCost
{
	[XmlIgnore]
	public StaticString ResourceName { get; set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return (object)this.ResourceName == null ? null : this.ResourceName.ToString();
		}

		set
		{
			this.ResourceName = value == null ? null : new StaticString(value);
		}
	}

	[XmlAttribute("Value")]
	public float Value { get; set; }

	public float GetValueFor(Empire empire, DiplomaticTerm diplomaticTerm)
	{
		return this.GetValueFor(empire, empire, diplomaticTerm.EmpireWhichProposes, diplomaticTerm.EmpireWhichReceives);
	}

	/// <summary>
	/// The reference empire is the one whose values a computed cost would read; a fixed cost only asks
	/// whether the evaluating empire is the one which provides.
	/// </summary>
	public float GetValueFor(Empire reference, Empire evaluator, Empire provider, Empire receiver)
	{
		return evaluator == provider ? this.Value : 0f;
	}
}
