/*
 * A data-table entry, filled from XML, that says whether a node starts invisible, whether it is
 * skipped for galaxy discovery, and which prerequisites apply.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class NodeVisibilityConditionsDefinition : DatatableElement, IPrerequisiteProvider
{
	public NodeVisibilityConditionsDefinition()
	{
		// XML reading does not apply DefaultValue, so the constructor sets true itself; a missing
		// StartInvisible attribute therefore reads as true.
		this.StartInvisible = true;
	}

	[DefaultValue(true), XmlAttribute]
	public bool StartInvisible { get; private set; }

	[XmlAttribute]
	public bool IgnoreForGalaxyDiscovery { get; private set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Each XmlElement maps an element name to a concrete Prerequisite subtype, so the six mixed
	/// element kinds deserialize into one array in document order.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"), XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite"), XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite"), XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite"), XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite"), XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }
}
