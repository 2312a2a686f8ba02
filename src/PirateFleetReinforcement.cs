/*
 * Describes one pirate reinforcement option: a cost, the ship designs it adds and the simulation
 * descriptors it applies, all named by XML references. The design and descriptor arrays are
 * resolved on first access and cached in private fields. GetDescriptors hands the cached
 * descriptors to the descriptor-effect interface.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class PirateFleetReinforcement : IShipDesignInfoListProvider, IDescriptorEffectProvider
{
	public static readonly StaticString DescriptorType = "PirateReinforcement";

	private ShipDesignDefinition[] shipDesignDefinition;

	private SimulationDescriptor[] simulationDescriptors;

	[XmlElement("ShipDesignReference")]
	public XmlNamedReference[] ShipDesignReferences { get; private set; }

	[XmlElement("SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; private set; }

	[XmlIgnore]
	public ShipDesignDefinition[] ShipDesignDefinitions
	{
		get
		{
			// Once the cache field is filled, ?? skips the lookup. The helper gets the field by
			// ref so it can store what it resolves.
			return shipDesignDefinition ?? XmlNamedReference.GetInstancesFromXmlReferences(ShipDesignReferences, ref shipDesignDefinition);
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			return simulationDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReferences, ref simulationDescriptors);
		}
	}

	[XmlAttribute]
	public float Cost { get; private set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			return "Fleet";
		}
	}

	public PirateFleetReinforcement()
	{
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return SimulationDescriptors;
	}
}
