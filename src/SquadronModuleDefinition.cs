/// <summary>
/// A hangar module launching squadrons; squadrons fight at every range without penalty.
/// </summary>
public class SquadronModuleDefinition : ModuleDefinition
{
	public enum SquadronType
	{
		Fighter,
		Bomber
	}

	[System.Xml.Serialization.XmlAttribute("SquadronType")]
	public SquadronModuleDefinition.SquadronType Type { get; set; }
}
