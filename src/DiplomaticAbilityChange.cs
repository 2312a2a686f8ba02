/*
 * Describes, in XML data, one change to a diplomatic ability: which ability is meant, whether to
 * add or remove it, and the prerequisites attached to the change.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DiplomaticAbilityChange : IPrerequisiteProvider
{
	public enum AbilityOperation
	{
		Add,
		Remove
	}

	/// <summary>
	/// Runtime form of the reference; excluded from XML because the string property below carries
	/// it.
	/// </summary>
	[XmlIgnore]
	public StaticString DiplomaticAbilityReference { get; set; }

	[XmlAttribute("DiplomaticAbilityReference")]
	public string XmlSerializableDiplomaticAbilityReference
	{
		get
		{
			// Bridges StaticString and string in both directions so the XML serializer can read
			// and write the attribute.
			return DiplomaticAbilityReference;
		}
		set
		{
			DiplomaticAbilityReference = value;
		}
	}

	/// <summary>
	/// An absent Operation attribute leaves Add, the enum's first value and the declared default.
	/// </summary>
	[XmlAttribute("Operation")]
	[DefaultValue(AbilityOperation.Add)]
	public AbilityOperation Operation { get; set; }

	/// <summary>
	/// The two attributes let the array hold either prerequisite kind, each written under its own
	/// element name.
	/// </summary>
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }
}
