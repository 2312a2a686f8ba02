/*
 * Holds one weighted fleet-spawn entry of a pirate power level: ship designs resolved on first
 * access from XML references, plus optional reinforcements. PostDeserialization is called by the
 * owning definition. It replaces missing arrays with empty ones and logs entries that have a
 * non-positive weight or no content at all.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class PirateFleetSpawn
{
	private ShipDesignDefinition[] shipDesignDefinitions;

	[XmlElement("ShipDesignReference")]
	public XmlNamedReference[] ShipDesignReferences { get; private set; }

	[XmlIgnore]
	public ShipDesignDefinition[] ShipDesignDefinitions
	{
		get
		{
			return shipDesignDefinitions ?? XmlNamedReference.GetInstancesFromXmlReferences(ShipDesignReferences, ref shipDesignDefinitions);
		}
	}

	[XmlAttribute]
	[DefaultValue(1)]
	public int Weight { get; private set; }

	[XmlElement("Reinforcement")]
	public PirateFleetReinforcement[] Reinforcements { get; private set; }

	public PirateFleetSpawn()
	{
		// Set by hand because DefaultValue only affects XML serialization, not construction.
		Weight = 1;
	}

	public void PostDeserialization(PiratePowerLevelDefinition parent)
	{
		if (ShipDesignReferences == null)
		{
			ShipDesignReferences = new XmlNamedReference[0];
		}
		if (Weight <= 0)
		{
			Data.LogError("{0} {1} has a FleetSpawn with an invalid weight", new object[2] { parent.GetType(), parent.Name });
		}
		if (Reinforcements == null)
		{
			Reinforcements = new PirateFleetReinforcement[0];
		}
		// Both arrays are non-null by this point, so their lengths can be summed directly.
		if (ShipDesignReferences.Length + Reinforcements.Length == 0)
		{
			Data.LogError("{0} {1} has a FleetSpawn with no content", new object[2] { parent.GetType(), parent.Name });
		}
	}
}
