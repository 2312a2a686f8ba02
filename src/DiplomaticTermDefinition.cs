using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The data of a diplomatic term: its name and the prerequisites that say when it may be put in a contract
/// (on the proposing empire, and on its relation with the receiving one).
/// </summary>
public class DiplomaticTermDefinition : ForeignAffairsConstructibleElement
{
	public DiplomaticTermDefinition()
	{
		this.DiplomaticCosts = new IDiplomaticCost[0];
	}

	[XmlElement(Type = typeof(DiplomaticCost), ElementName = "DiplomaticCost")]
	[XmlElement(Type = typeof(DiplomaticCustomCost), ElementName = "DiplomaticCustomCost")]
	public IDiplomaticCost[] DiplomaticCosts { get; set; }

	// The relation the proposing empire must have with the receiving one for the term to be offered.
	[XmlElement(Type = typeof(EmpireDiplomaticRelationStatePrerequisite), ElementName = "StatePrerequisite")]
	public EmpireDiplomaticRelationPrerequisite[] DiplomacyPrerequisites { get; set; }

	public static class Names
	{
		public static readonly StaticString DeclareWar = "DeclareWar";

		public static readonly StaticString AskAlliance = "AskAlliance";

		public static readonly StaticString FactionPact = "FactionPact";

		public static readonly StaticString ColonizedStarSystemDeal = "ColonizedStarSystemDeal";
	}
}
