/*
 * Describes a kind of planet resource deposit loaded from a datatable, resolving its XML
 * references when they are first read. Descriptors are resolved through
 * SimulationDescriptorReference into a cached array, while the ownership descriptor and the
 * related resource are looked up by name in their databases and kept once found. The sub-category
 * attribute is turned into a StaticString as it is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A kind of resource deposit on planets: the resource it yields, its descriptors, and the
/// descriptor marking a planet whose owner exploits it.
/// </summary>
public class ResourceDepositDefinition : DatatableElement
{
	/// <summary>
	/// Descriptor type of the ownership descriptors, so they can all be removed at once.
	/// </summary>
	public static readonly StaticString OwnershipDescriptorType = "ResourceDepositOwnership";

	/// <summary>
	/// Caches for the resolved references, filled by the getters below.
	/// </summary>
	private SimulationDescriptor[] descriptors;
	private SimulationDescriptor depositOwnershipDescriptor;
	private ResourceDefinition relatedResourceDefinition;

	public enum ResourceRarity
	{
		Common,
		Rare
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Gives an empty array rather than null when nothing resolves, so callers can loop
			// without a check.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
		}
	}

	[XmlAttribute("DepositOwnershipDescriptor")]
	public string DepositOwnershipDescriptorReference { get; set; }

	[XmlIgnore]
	public SimulationDescriptor DepositOwnershipDescriptor
	{
		get
		{
			// A failed lookup leaves the field null, so the database is asked again on the next
			// read; an empty reference never triggers a lookup.
			if (this.depositOwnershipDescriptor == null && !string.IsNullOrEmpty(this.DepositOwnershipDescriptorReference))
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				// With no database yet, null is returned and nothing is cached.
				if (database != null)
				{
					database.TryGetValue(this.DepositOwnershipDescriptorReference, out this.depositOwnershipDescriptor);
				}
			}

			return this.depositOwnershipDescriptor;
		}
	}

	[XmlAttribute("RelatedResource")]
	public string XmlSerializableRelatedResourceDefinitionReference { get; set; }

	[XmlIgnore]
	public ResourceDefinition RelatedResourceDefinition
	{
		get
		{
			// Same lazy lookup as the ownership descriptor: retried on every read until it
			// succeeds.
			if (this.relatedResourceDefinition == null && !string.IsNullOrEmpty(this.XmlSerializableRelatedResourceDefinitionReference))
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				if (database != null)
				{
					database.TryGetValue(this.XmlSerializableRelatedResourceDefinitionReference, out this.relatedResourceDefinition);
				}
			}

			return this.relatedResourceDefinition;
		}
	}

	[XmlAttribute("Rarity")]
	public ResourceDepositDefinition.ResourceRarity Rarity { get; set; }

	/// <summary>
	/// Strategic or Luxury.
	/// </summary>
	[XmlIgnore]
	public StaticString SubCategory { get; private set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return (this.SubCategory == null) ? null : this.SubCategory.ToString();
		}

		set
		{
			// Only null stays null; an empty string still becomes a StaticString.
			this.SubCategory = (value == null) ? null : new StaticString(value);
		}
	}

	/// <summary>
	/// The deposit is not used up when exploited.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("Indestructible")]
	public bool Indestructible { get; set; }

	/// <summary>
	/// Goes through Descriptors, so resolution happens on first enumeration; yields nothing when
	/// there are none.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		SimulationDescriptor[] values = this.Descriptors;
		for (int i = 0; i < values.Length; i++)
		{
			yield return values[i];
		}
	}
}
