/*
 * Holds the resources a logistics module may collect as StaticString values and mirrors them as
 * plain strings for XML, which reads and writes only the string property.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A module that collects and transfers resources; it names the resources it can carry.
/// </summary>
public class LogisticsModuleDefinition : ModuleDefinition
{
	public LogisticsModuleDefinition()
	{
		this.CollectibleResources = new StaticString[0];
	}

	[XmlIgnore]
	public StaticString[] CollectibleResources { get; private set; }

	[XmlElement("CollectibleResource")]
	public string[] XmlSerializableCollectibleResources
	{
		get
		{
			return Array.ConvertAll(this.CollectibleResources, resource => (string)resource);
		}
		set
		{
			// A null XML value becomes an empty array, so HasResource searches an empty list
			// rather than null.
			this.CollectibleResources = (value == null) ? new StaticString[0] : Array.ConvertAll(value, resource => new StaticString(resource));
		}
	}

	public bool HasResource(StaticString resourceName)
	{
		return Array.IndexOf(this.CollectibleResources, resourceName) >= 0;
	}
}
