using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A trait a faction is made of: its descriptors, its cost in the custom faction editor, its level
/// within its family (TraitName1, TraitName2, ...) and what it unlocks. A trait converts to its
/// name, so it can be compared with and looked up by a StaticString.
/// </summary>
public class FactionTrait : DatatableElement
{
	public static readonly StaticString AffinityGameplayTimeLords = new StaticString("AffinityGameplayTimeLords");

	public static readonly StaticString AffinityGameplayUnfallen = new StaticString("AffinityGameplayUnfallen");

	public static readonly StaticString AffinityGameplayVampirilis = new StaticString("AffinityGameplayVampirilis");

	public static readonly StaticString AffinityMappingHoratio = new StaticString("AffinityMappingHoratio");

	public static readonly StaticString AffinityMappingSophons = new StaticString("AffinityMappingSophons");

	public static readonly StaticString AffinityMappingTimeLords = new StaticString("AffinityMappingTimeLords");

	public static readonly StaticString AffinityMappingUnfallen = new StaticString("AffinityMappingUnfallen");

	public static readonly StaticString AffinityMappingVampirilis = new StaticString("AffinityMappingVampirilis");

	public static readonly StaticString AffinityMappingVenetians = new StaticString("AffinityMappingVenetians");

	public static readonly StaticString ManualHomeSystem = new StaticString("FactionTraitManualHomeSystem");

	public static readonly StaticString SubCategoryHomeSystemType = new StaticString("HomeSystemType");

	public FactionTrait()
	{
		this.Descriptors = new SimulationDescriptor[0];
	}

	public float Cost { get; set; }

	public float Level { get; set; }

	public bool IsCustom { get; set; }

	public bool IsHidden { get; set; }

	public StaticString SubCategory { get; set; }

	public DatatableElement TraitCategory { get; set; }

	public SimulationDescriptor[] Descriptors { get; set; }

	public IndustryConstructibleElement[] ColonyImprovements { get; set; }

	public IndustryConstructibleElement[] OutpostImprovements { get; set; }

	public StaticString[] UnlockedAbstractShipDesigns { get; set; }

	public static implicit operator StaticString(FactionTrait factionTrait)
	{
		return (factionTrait != null) ? factionTrait.Name : null;
	}

	/// <summary>
	/// Two traits are of the same family when their names differ only by the trailing level digits.
	/// </summary>
	public static bool AreLevelRelated(FactionTrait left, FactionTrait right)
	{
		if (left == null || right == null || StaticString.IsNullOrEmpty(left.Name) || StaticString.IsNullOrEmpty(right.Name))
		{
			return false;
		}
		return string.Equals(FactionTrait.GetFamilyName(left.Name.ToString()), FactionTrait.GetFamilyName(right.Name.ToString()), StringComparison.Ordinal);
	}

	private static string GetFamilyName(string name)
	{
		return name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
	}

	/// <summary>
	/// A command a trait runs on its empire (e.g. once the home system is known): a name and its arguments.
	/// </summary>
	public class Command : ISerializable
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlElement("Argument")]
		public string[] Arguments { get; set; }

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.Arguments = serializer.SerializeElement<string>("Arguments", this.Arguments);
		}
	}
}
