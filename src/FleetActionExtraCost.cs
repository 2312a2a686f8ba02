using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Extra cost of a fleet action as read from the data: the value is the element text, the resource
/// name, location and flags are attributes.
/// </summary>
public class FleetActionExtraCost : IActionExtraCost
{
	public FleetActionExtraCost()
	{
		this.Location = ExtraCostLocation.AllShips;
	}

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlAttribute("Location")]
	[DefaultValue(ExtraCostLocation.AllShips)]
	public ExtraCostLocation Location { get; set; }

	[XmlText]
	public float Value { get; set; }

	[XmlIgnore]
	public StaticString[] Flags { get; private set; }

	/// <summary>
	/// Space-separated failure flags.
	/// </summary>
	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			return (this.Flags == null) ? null : string.Join(" ", System.Array.ConvertAll(this.Flags, flag => (string)flag));
		}
		set
		{
			this.Flags = string.IsNullOrEmpty(value) ? null : System.Array.ConvertAll(value.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries), flag => (StaticString)flag);
		}
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool Instant { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool InstantOnCompletion { get; set; }

	public float GetValue(InterpreterContext context)
	{
		return this.Value;
	}
}
