using System.Xml.Serialization;

/// <summary>
/// An outpost action aimed at targets beside the outpost itself (the AI sees it as a steal).
/// </summary>
[XmlRoot("OutpostActionWithTargetsDefinition")]
[XmlType("OutpostActionWithTargetsDefinition")]
public class OutpostActionWithTargetsDefinition : OutpostActionDefinition
{
}
