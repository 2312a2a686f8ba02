/*
 * Defines a data-table entry for one pirate power level. It holds the level number, a difficulty,
 * a minimum power point stock, weighted fleet spawns, a fleet mission reference, an optional loot
 * droplist and the simulation descriptors it applies. XML strings and named references become
 * StaticString values, or are resolved to definitions when read. PostDeserialization passes
 * validation down into every fleet spawn and the droplist. It passes this definition along so
 * their errors name this entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class PiratePowerLevelDefinition : DatatableElement, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
	private static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	private static readonly Tags ReadOnlyIgnoreContextTags = new Tags("ClassEmpire");

	private SimulationDescriptor[] descriptors;

	private FleetMissionDefinition fleetMissionDefinition;

	[XmlAttribute]
	public int PowerLevel { get; private set; }

	/// <summary>
	/// XML reads and writes the difficulty as a plain string. The setter stores it through
	/// StaticString's conversion from string.
	/// </summary>
	[XmlAttribute("Difficulty")]
	public string XmlSerializableDifficulty
	{
		get
		{
			return Difficulty;
		}
		private set
		{
			Difficulty = value;
		}
	}

	[XmlIgnore]
	public StaticString Difficulty { get; private set; }

	[XmlAttribute]
	public float MinimumPowerPointsStock { get; private set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// This getter has no ?? guard, so the resolve helper runs on every access with the
			// cache passed by ref. GetDescriptors adds the short-cut.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public Tags IgnoreContextTags
	{
		get
		{
			return ReadOnlyIgnoreContextTags;
		}
	}

	[XmlIgnore]
	public virtual StaticString DefaultClass
	{
		get
		{
			return ReadOnlyDefaultClass;
		}
	}

	[XmlElement("FleetSpawn")]
	public PirateFleetSpawn[] FleetSpawns { get; private set; }

	[XmlElement]
	public XmlNamedReference FleetMissionDefinitionReference { get; private set; }

	[XmlIgnore]
	public FleetMissionDefinition FleetMissionDefinition
	{
		get
		{
			return fleetMissionDefinition ?? XmlNamedReference.GetInstanceFromXmlReference(FleetMissionDefinitionReference, ref fleetMissionDefinition);
		}
	}

	[DefaultValue(null)]
	[XmlElement("Droplist")]
	public PirateDroplist Droplist { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return descriptors ?? Descriptors;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A missing spawn list becomes empty so it can be iterated. A missing Droplist stays null,
		// and GetLoot is then unavailable.
		if (FleetSpawns == null)
		{
			FleetSpawns = new PirateFleetSpawn[0];
		}
		else
		{
			for (int i = 0; i < FleetSpawns.Length; i++)
			{
				FleetSpawns[i].PostDeserialization(this);
			}
		}
		if (Droplist != null)
		{
			Droplist.PostDeserialization(this);
		}
	}
}
