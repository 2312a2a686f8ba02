/*
 * Describes one kind of encounter flotilla read from XML and decides whether the flotilla, and the
 * ships put into it, are allowed. XmlSerializer fills the properties from attributes and child
 * elements, and the checks only read those values. IsFlotillaValid tests the flotilla-level
 * prerequisites against a context. IsShipValid and IsShipListValid run the same three ship checks
 * in a fixed order (size quotas, then the command point ceiling, then per-ship prerequisites) and
 * stop at the first failure. Descriptors, the formation and the play status modifiers are resolved
 * from the serialized references when asked for.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

using ComponentModel = System.ComponentModel;

public class EncounterFlotillaDefinition : IPrerequisiteProvider, IDescriptorEffectProvider
{
	#region Static Fields

	static private Cyrotor.StaticString shipSizeDescriptorType = new Cyrotor.StaticString("ShipSize");
	static private Cyrotor.StaticString descriptorsApplicationClass = new Cyrotor.StaticString("ClassFlotilla");

	#endregion

	#region Fields

	private SimulationDescriptor[] descriptors;
	private List<Cyrotor.StaticString> forbiddenShipSizes;

	public Cyrotor.StaticString DefaultClass
	{
		get { return descriptorsApplicationClass; }
	}

	#endregion

	#region Constructors and Finalizer

	/// <summary>
	/// Sets the values that match the DefaultValue attributes below, so an element that omits those
	/// attributes keeps them. CommandPointsMax of -1 means no ceiling, because CheckCommandPoints
	/// only tests a maximum that is zero or more.
	/// </summary>
	public EncounterFlotillaDefinition()
	{
		this.OptimalRangeName = null;
		this.CommandPointsMin = 0;
		this.CommandPointsMax = -1;
		this.OrderOfAppearance = 0;
	}

	#endregion

	#region Properties

	[XmlIgnore]
	public Cyrotor.StaticString Name { get; private set; }

	/// <summary>
	/// The Name attribute is read and written as a string through this wrapper, which converts to
	/// and from the StaticString kept in Name.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		private set { this.Name = value; }
	}

	[XmlIgnore]
	public Cyrotor.StaticString OptimalRangeName { get; private set; }

	/// <summary>
	/// Same string wrapper for OptimalRangeName; when the attribute is missing, the value stays
	/// null as set in the constructor.
	/// </summary>
	[XmlAttribute("OptimalRangeName")]
	[ComponentModel.DefaultValue(null)]
	public string XmlSerializableOptimalRangeName
	{
		get { return this.OptimalRangeName; }
		private set { this.OptimalRangeName = value; }
	}

	[XmlAttribute("CommandPointMin")]
	[ComponentModel.DefaultValue(0)]
	public int CommandPointsMin { get; private set; }

	[XmlAttribute("CommandPointMax")]
	[ComponentModel.DefaultValue(-1)]
	public int CommandPointsMax { get; private set; }

	[XmlAttribute("OrderOfAppearance")]
	[ComponentModel.DefaultValue(0)]
	public int OrderOfAppearance { get; private set; }

	[XmlAttribute("UICommandPointsMinForUnlock")]
	[ComponentModel.DefaultValue(0)]
	public int UICommandPointsMinForUnlock { get; private set; }

	[XmlAttribute("UIShipsMinForUnlock")]
	[ComponentModel.DefaultValue(0)]
	public int UIShipsMinForUnlock { get; private set; }

	/// <summary>
	/// Each element name maps to its own Prerequisite subclass, and all of them land in one array
	/// that IsFlotillaValid checks in document order.
	/// </summary>
	[XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; private set; }

	/// <summary>
	/// Ship-level prerequisites use their own element names so they stay apart from the
	/// flotilla-level ones; CheckShipPrerequisites tests them against each ship's own context.
	/// </summary>
	[XmlElement(typeof(PathPrerequisite), ElementName = "ShipPathPrerequisite")]
	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "ShipInterpreterPrerequisite")]
	public Prerequisite[] ShipPrerequisites { get; private set; }

	/// <summary>
	/// Upper bounds on how many ships of a hull size the flotilla may hold; hull sizes with no
	/// quota entry are not limited.
	/// </summary>
	[XmlElement(typeof(EncounterFlotillaDefinition.ShipSizeQuota), ElementName = "ShipSizeQuota")]
	public EncounterFlotillaDefinition.ShipSizeQuota[] Quotas { get; private set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Resolves the serialized references on every read, handing the descriptors field to
			// the helper by reference so the helper can keep the resolved array there.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement(typeof(EncounterPlayStatusModifierDefinition), ElementName = "PlayStatusModifier")]
	public EncounterPlayStatusModifierDefinition[] PlayStatusModifiers { get; private set; }

	[XmlElement(typeof(XmlNamedReference), ElementName = "FormationReference")]
	public XmlNamedReference FormationReference { get; private set; }
	#endregion

	#region Methods

	/// <summary>
	/// Reads the Descriptors property again on each step, so every step goes back through the
	/// reference helper.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			yield return this.Descriptors[i];
		}
	}

	/// <summary>
	/// A null context fails without recording anything. Otherwise prerequisites are tested in array
	/// order, and only the first failing one is added to failureInfos, which may be null. Having no
	/// prerequisites at all counts as valid.
	/// </summary>
	public bool IsFlotillaValid(PrerequisiteContext prerequisiteContext, List<FailureInfo> failureInfos = null)
	{
		if (prerequisiteContext == null)
		{
			return false;
		}

		if (this.Prerequisites != null)
		{
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				Prerequisite prerequisite = this.Prerequisites[i];
				if (!PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite))
				{
					FailureInfo.Add(prerequisite, failureInfos);
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Tests adding ship to flotillaShips without changing the list: the quota and command point
	/// checks count flotillaShips plus this one ship. No failure details are collected here.
	/// </summary>
	public bool IsShipValid(EncounterShipSetup ship, List<EncounterShipSetup> flotillaShips)
	{
		if (!CheckQuotas(flotillaShips, ship))
		{
			return false;
		}

		if (!CheckCommandPoints(flotillaShips, ship))
		{
			return false;
		}

		if (!CheckShipPrerequisites(ship))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks an already assembled list with no extra ship; the per-ship prerequisite loop runs
	/// only after the whole list has passed the quota and command point totals.
	/// </summary>
	public bool IsShipListValid(List<EncounterShipSetup> ships)
	{
		if (!CheckQuotas(ships))
		{
			return false;
		}

		if (!CheckCommandPoints(ships))
		{
			return false;
		}

		for (int s = 0; s < ships.Count; s++)
		{
			EncounterShipSetup shipSetup = ships[s];
			if (!CheckShipPrerequisites(shipSetup))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns null both when no FormationReference is set and when the lookup yields null.
	/// </summary>
	public EncounterFormationDefinition GetFormationDefinition()
	{
		if (this.FormationReference != null)
		{
			EncounterFormationDefinition formationDefinition = null;
			if (XmlNamedReference.GetInstanceFromXmlReference<EncounterFormationDefinition>(this.FormationReference, ref formationDefinition) != null)
			{
				return formationDefinition;
			}
		}

		return null;
	}

	/// <summary>
	/// A modifier is yielded only when its tags contain every bit of statusTags, not just one of
	/// them. Asking for two flags returns only the modifiers that carry both, and an empty
	/// statusTags matches every modifier.
	/// </summary>
	public IEnumerable<EncounterPlayStatusModifierDefinition> GetModifiersByStatus(EncounterPlayStatusTags statusTags)
	{
		if (this.PlayStatusModifiers != null)
		{
			for (int i = 0; i < this.PlayStatusModifiers.Length; i++)
			{
				if ((this.PlayStatusModifiers[i].StatusTags & statusTags) == statusTags)
				{
					yield return this.PlayStatusModifiers[i];
				}
			}
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Each prerequisite is checked against the ship's own prerequisite context. The first failure
	/// is recorded in failureInfos, which may be null, and ends the check.
	/// </summary>
	private bool CheckShipPrerequisites(EncounterShipSetup shipSetup, List<FailureInfo> failureInfos = null)
	{
		if (this.ShipPrerequisites != null)
		{
			for (int i = 0; i < this.ShipPrerequisites.Length; i++)
			{
				if (!this.ShipPrerequisites[i].Check(shipSetup.Ship.PrerequisiteContext))
				{
					FailureInfo.Add(this.ShipPrerequisites[i], failureInfos);
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Sums CommandPoints over all ships plus additionalShip and fails only when the total is above
	/// CommandPointsMax. With a maximum of 10 and ships worth 4 and 4, a new ship worth 3 gives 11
	/// and fails, while one worth 2 gives exactly 10 and passes. A negative maximum skips the sum.
	/// </summary>
	private bool CheckCommandPoints(List<EncounterShipSetup> ships, EncounterShipSetup additionalShip = null)
	{
		if (this.CommandPointsMax >= 0)
		{
			int commandPoints = 0;
			for (int s = 0; s < ships.Count; s++)
			{
				commandPoints += ships[s].Ship.CommandPoints;
			}

			if (additionalShip != null)
			{
				commandPoints += additionalShip.Ship.CommandPoints;
			}

			if (commandPoints > this.CommandPointsMax)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// For each quota, counts the ships whose hull size equals the quota's size, adds
	/// additionalShip if it matches, and fails as soon as a count is above the quota. With a quota
	/// of 2 and two such ships already present, adding a third gives 3 and fails.
	/// </summary>
	private bool CheckQuotas(List<EncounterShipSetup> flotillaShips, EncounterShipSetup additionalShip = null)
	{
		if (this.Quotas != null)
		{
			for (int i = 0; i < this.Quotas.Length; i++)
			{
				EncounterFlotillaDefinition.ShipSizeQuota quota = this.Quotas[i];
				Cyrotor.StaticString shipSize = quota.ShipSize;
				int count = 0;
				for (int j = 0; j < flotillaShips.Count; j++)
				{
					if (flotillaShips[j].ShipDesign.Hull.Size == shipSize)
					{
						count++;
					}
				}

				if (additionalShip != null && additionalShip.ShipDesign.Hull.Size == shipSize)
				{
					count++;
				}

				if (count > quota.Quota)
				{
					return false;
				}
			}
		}

		return true;
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// One XML quota entry: a hull size and the largest number of ships of that size.
	/// </summary>
	public class ShipSizeQuota
	{
		#region Constructors and Finalizer

		public ShipSizeQuota()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// String wrapper for the ShipSize attribute, converting to and from the StaticString in
		/// ShipSize.
		/// </summary>
		[XmlAttribute("ShipSize")]
		public string XmlSerializableShipSize
		{
			get
			{
				return this.ShipSize;
			}
			set
			{
				this.ShipSize = value;
			}
		}

		[XmlIgnore]
		public Cyrotor.StaticString ShipSize { get; set; }

		[XmlAttribute("Quota")]
		public int Quota { get; set; }

		#endregion
	}

	#endregion
}
