/*
 * Reads a ship hull from XML and turns its raw attributes and elements into typed values. Size and
 * the module cost property are converted to StaticString in their XML setters. Tags and roles are
 * built on first read and cached in private fields, so later changes to XmlSerializableTags or
 * RoleReferences do not reach them. Descriptor references are resolved through a cache field
 * passed by ref. As a cost and prerequisite provider it returns the XML costs and prerequisites,
 * no cost reductions or stocks, and an infinite buyout modifier.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// A ship hull a technology unlocks: its size, the roles and weapons it allows, its costs, and the
/// gui element of each faction skin ("Name" or "Name" + skin).
/// </summary>
public class HullDefinition : UnlockDatatableElement, ICostProvider, IPrerequisiteProvider
{
	/// <summary>
	/// Cache that the resolver fills through ref on the first read of Descriptors.
	/// </summary>
	private SimulationDescriptor[] descriptors;
	/// <summary>
	/// Stays null until GetRoles first runs; after that it holds the resolved roles, possibly an
	/// empty array.
	/// </summary>
	private ShipRoleDefinition[] roles;
	/// <summary>
	/// Built on the first read of Tags, from XmlSerializableTags.
	/// </summary>
	private Tags tags;

	[XmlAttribute("Category")]
	public string Category { get; set; }

	[XmlAttribute("SubCategory")]
	public string SubCategory { get; set; }

	[XmlIgnore]
	public StaticString Size { get; private set; }

	[XmlAttribute("Size")]
	public string XmlSerializableSize
	{
		get
		{
			// A null Size gives a null string, so the attribute is left out when writing XML.
			return (this.Size == null) ? null : this.Size.ToString();
		}

		set
		{
			// Unlike the module cost property setter, an empty value is not turned into null here.
			this.Size = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlAttribute("Tags")]
	public string XmlSerializableTags { get; set; }

	[XmlIgnore]
	public Tags Tags
	{
		get
		{
			if (this.tags == null)
			{
				// For example, "Heavy, Armored" splits into "Heavy" and "Armored";
				// RemoveEmptyEntries drops the empty piece between the comma and the space. A null
				// or empty attribute gives an empty Tags.
				this.tags = string.IsNullOrEmpty(this.XmlSerializableTags) ? new Tags() : new Tags(this.XmlSerializableTags.Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
			}

			return this.tags;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// When the resolver returns null, an empty array is returned instead, so callers can
			// loop without a null check.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
		}
	}

	[XmlElement("Role")]
	public XmlNamedReference[] RoleReferences { get; set; }

	[XmlElement("AvailableWeapon")]
	public string[] XmlSerializableAvailableWeapons { get; set; }

	[XmlIgnore]
	public IEnumerable<StaticString> AvailableWeapons
	{
		get
		{
			// Lazy iterator: each enumeration makes new StaticStrings, and a missing list yields
			// nothing.
			if (this.XmlSerializableAvailableWeapons == null)
			{
				yield break;
			}

			for (int i = 0; i < this.XmlSerializableAvailableWeapons.Length; i++)
			{
				yield return new StaticString(this.XmlSerializableAvailableWeapons[i]);
			}
		}
	}

	/// <summary>
	/// DefaultValue lets the serializer omit the attribute when it is 1, and the initializer keeps
	/// 1 when the attribute is absent.
	/// </summary>
	[DefaultValue(1f)]
	[XmlAttribute("ModuleCostMultiplier")]
	public float ModuleCostMultiplier { get; set; } = 1f;

	/// <summary>
	/// When set, the empire property giving the module cost multiplier instead of the fixed one.
	/// </summary>
	[XmlIgnore]
	public StaticString ModuleCostMultiplierProperty { get; private set; }

	[XmlAttribute("ModuleCostMultiplierProperty")]
	public string XmlSerializableModuleCostMultiplierProperty
	{
		get
		{
			return (this.ModuleCostMultiplierProperty == null) ? null : this.ModuleCostMultiplierProperty.ToString();
		}

		set
		{
			// A null or empty attribute leaves ModuleCostMultiplierProperty unset.
			this.ModuleCostMultiplierProperty = string.IsNullOrEmpty(value) ? null : new StaticString(value);
		}
	}

	/// <summary>
	/// Two element names map to two cost types in one array, which keeps the order found in the
	/// XML.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public ICost[] XmlSerializableCosts { get; protected set; }

	[XmlIgnore]
	public ICost[] Costs
	{
		get
		{
			return this.XmlSerializableCosts;
		}
	}

	[XmlIgnore]
	public float BuyoutCostModifier
	{
		get
		{
			// Fixed in code; it is not read from XML.
			return float.PositiveInfinity;
		}
	}

	[XmlIgnore]
	public CostReduction[] CostReductions
	{
		get
		{
			// Null rather than an empty array, so callers must check for null.
			return null;
		}
	}

	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		get
		{
			// Null rather than an empty array, so callers must check for null.
			return null;
		}
	}

	/// <summary>
	/// Three element names fill one array with the matching prerequisite types, in XML order.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// The first role the hull allows; null when it allows none. Roles carry no prerequisites, so
	/// every empire gets the same one.
	/// </summary>
	public ShipRoleDefinition GetFirstAvailableRole(Empire empire)
	{
		// References that did not resolve are skipped, so with references [A, B] and A missing
		// from the database, B is returned.
		ShipRoleDefinition[] availableRoles = this.GetRoles();
		return (availableRoles.Length > 0) ? availableRoles[0] : null;
	}

	/// <summary>
	/// The hull's gui element for the faction skin, when the skin has one; the default otherwise.
	/// </summary>
	public string GetGuiElementName(string factionShipsCustomSkin)
	{
		// With skin "Red" and Name "HullA", "HullARed" is returned if a gui element of that name
		// exists, and "HullA" otherwise; a null or empty skin goes straight to the plain name.
		if (!string.IsNullOrEmpty(factionShipsCustomSkin))
		{
			string skinnedName = this.Name + factionShipsCustomSkin;
			if (Gui.GetGuiElement(skinnedName) != null)
			{
				return skinnedName;
			}
		}

		return this.Name;
	}

	private ShipRoleDefinition[] GetRoles()
	{
		if (this.roles == null)
		{
			List<ShipRoleDefinition> result = new List<ShipRoleDefinition>();
			// When no database is found, the empty result is still cached, so roles are not looked
			// up again on later calls.
			IDatabase<ShipRoleDefinition> database = Databases.GetDatabase<ShipRoleDefinition>(false);
			if (database != null && this.RoleReferences != null)
			{
				for (int i = 0; i < this.RoleReferences.Length; i++)
				{
					ShipRoleDefinition role;
					// Names missing from the database are skipped silently, and duplicate
					// references give duplicate roles.
					if (database.TryGetValue(this.RoleReferences[i].Name, out role))
					{
						result.Add(role);
					}
				}
			}

			this.roles = result.ToArray();
		}

		return this.roles;
	}
}
