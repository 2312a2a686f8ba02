using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// How much a system supervisor of the given name values something (a recipe ingredient...).
/// </summary>
public class SupervisorGain
{
	// For XML serialization
	public SupervisorGain()
	{
	}

	public SupervisorGain(StaticString name, float weight)
	{
		this.Name = name;
		this.Weight = weight;
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (this.Name == null) ? null : this.Name.ToString();
		}

		set
		{
			this.Name = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlAttribute("Weight")]
	public float Weight { get; set; }
}
