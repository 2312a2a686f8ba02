using Cyrotor;

/// <summary>
/// The data of a diplomatic term: its name and the prerequisites that say when it may be put in a contract.
/// </summary>
public class DiplomaticTermDefinition : ForeignAffairsConstructibleElement
{
	public static class Names
	{
		public static readonly StaticString DeclareWar = "DeclareWar";

		public static readonly StaticString AskAlliance = "AskAlliance";

		public static readonly StaticString FactionPact = "FactionPact";

		public static readonly StaticString ColonizedStarSystemDeal = "ColonizedStarSystemDeal";
	}
}
