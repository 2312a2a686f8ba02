/*
 * Weapon module data read from XML: a weapon type plus a list of ranges, each naming a targeting
 * range and a penalty property. A range finds its EncounterTargetingRangeDefinition by name in the
 * database the first time it is read, then keeps it.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A weapon module: its weapon type and the targeting ranges it can fire at, each with the module
/// property holding its penalty at that range.
/// </summary>
public class WeaponModuleDefinition : ModuleDefinition
{
	public WeaponModuleDefinition()
	{
		// Starts empty rather than null, so a module built without any range still holds an empty
		// array.
		this.AvailableRanges = new WeaponModuleDefinition.AvailableRange[0];
	}

	[XmlAttribute("Type")]
	public WeaponType Type { get; set; }

	[XmlElement("AvailableRange")]
	public WeaponModuleDefinition.AvailableRange[] AvailableRanges { get; set; }

	public class AvailableRange
	{
		private EncounterTargetingRangeDefinition targetingRangeDefinition;

		[XmlAttribute("Range")]
		public string TargetingRangeName { get; set; }

		[XmlIgnore]
		public StaticString PenaltyPropertyName { get; private set; }

		[XmlAttribute("PenaltyProperty")]
		public string XmlSerializablePenaltyPropertyName
		{
			get
			{
				return this.PenaltyPropertyName;
			}
			set
			{
				this.PenaltyPropertyName = value;
			}
		}

		[XmlIgnore]
		public EncounterTargetingRangeDefinition TargetingRangeDefinition
		{
			get
			{
				// The lookup runs only while nothing is cached and a name is set. A name the
				// database lacks leaves the field null, so each later read looks it up again.
				if (this.targetingRangeDefinition == null && !string.IsNullOrEmpty(this.TargetingRangeName))
				{
					IDatabase<EncounterTargetingRangeDefinition> database = Databases.GetDatabase<EncounterTargetingRangeDefinition>(false);
					if (database != null)
					{
						database.TryGetValue(this.TargetingRangeName, out this.targetingRangeDefinition);
					}
				}
				return this.targetingRangeDefinition;
			}
		}
	}
}
