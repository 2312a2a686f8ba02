/*
 * Maps the XML attributes of a resource location onto typed values. The path text is parsed into a
 * SimulationPath as soon as it is set, and each property-name attribute is stored as a
 * StaticString. Null and empty text both become null, so an empty attribute reads back as null.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Where a resource is kept (e.g. on the empire, or on each colonized system) and the names of the
/// properties holding its stock, net income, bounds, accumulator and count there.
/// </summary>
public class ResourceLocationDefinition
{
	/// <summary>
	/// Parsed once in the path setter, so reading LocationPath does no work.
	/// </summary>
	private SimulationPath locationPath;
	/// <summary>
	/// Raw text kept so the attribute serializes back as it was given.
	/// </summary>
	private string path;

	/// <summary>
	/// Path, from the empire, of the objects holding the resource.
	/// </summary>
	[XmlAttribute("Path")]
	public string XmlSerializableLocationPath
	{
		get
		{
			return this.path;
		}

		set
		{
			this.path = value;
			// Empty or null text gives a null path instead of parsing.
			this.locationPath = string.IsNullOrEmpty(value) ? null : new SimulationPath(value);
		}
	}

	/// <summary>
	/// Null when no path was given, so callers must check it.
	/// </summary>
	[XmlIgnore]
	public SimulationPath LocationPath
	{
		get
		{
			return this.locationPath;
		}
	}

	/// <summary>
	/// Each StaticString below is set only through its XML string partner.
	/// </summary>
	[XmlIgnore]
	public StaticString ResourceStockPropertyName { get; private set; }

	[XmlAttribute("ResourceStockPropertyName")]
	public string XmlSerializableResourceStockPropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.ResourceStockPropertyName); }
		set { this.ResourceStockPropertyName = ResourceLocationDefinition.ToName(value); }
	}

	[XmlIgnore]
	public StaticString NetResourcePropertyName { get; private set; }

	[XmlAttribute("NetResourcePropertyName")]
	public string XmlSerializableNetResourcePropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.NetResourcePropertyName); }
		set { this.NetResourcePropertyName = ResourceLocationDefinition.ToName(value); }
	}

	[XmlIgnore]
	public StaticString MaximumResourceStockPropertyName { get; private set; }

	[XmlAttribute("MaximumResourceStockPropertyName")]
	public string XmlSerializableMaximumResourceStockPropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.MaximumResourceStockPropertyName); }
		set { this.MaximumResourceStockPropertyName = ResourceLocationDefinition.ToName(value); }
	}

	[XmlIgnore]
	public StaticString MinimumResourceStockPropertyName { get; private set; }

	[XmlAttribute("MinimumResourceStockPropertyName")]
	public string XmlSerializableMinimumResourceStockPropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.MinimumResourceStockPropertyName); }
		set { this.MinimumResourceStockPropertyName = ResourceLocationDefinition.ToName(value); }
	}

	[XmlIgnore]
	public StaticString AccumulatorPropertyName { get; private set; }

	[XmlAttribute("AccumulatorPropertyName")]
	public string XmlSerializableAccumulatorPropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.AccumulatorPropertyName); }
		set { this.AccumulatorPropertyName = ResourceLocationDefinition.ToName(value); }
	}

	[XmlIgnore]
	public StaticString ResourceCountPropertyName { get; private set; }

	[XmlAttribute("ResourceCountPropertyName")]
	public string XmlSerializableResourceCountPropertyName
	{
		get { return ResourceLocationDefinition.ToText(this.ResourceCountPropertyName); }
		set { this.ResourceCountPropertyName = ResourceLocationDefinition.ToName(value); }
	}

	/// <summary>
	/// A null name gives null text, so the XML attribute is left out.
	/// </summary>
	private static string ToText(StaticString name)
	{
		return (name == null) ? null : name.ToString();
	}

	/// <summary>
	/// Empty text counts as absent: "" and null both give null, so "" does not survive a round
	/// trip.
	/// </summary>
	private static StaticString ToName(string text)
	{
		return string.IsNullOrEmpty(text) ? null : new StaticString(text);
	}
}
