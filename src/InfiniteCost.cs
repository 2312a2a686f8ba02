using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A cost that is never paid off: the construction holding it goes on for ever and can't be rushed.
/// </summary>
public class InfiniteCost : ICost
{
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

	public bool Instant
	{
		get
		{
			return false;
		}
	}

	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	public float GetValue(InterpreterContext context = null)
	{
		return float.PositiveInfinity;
	}
}
