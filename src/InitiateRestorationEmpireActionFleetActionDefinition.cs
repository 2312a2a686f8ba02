/*
 * Restoration variant of the terraformation fleet action: it keeps every terraformation check but
 * estimates turns from restoration production and inverts the tag filter, so it offers only
 * constructibles tagged DestroyedTag, still excluding InvalidTag.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor;

[XmlRoot("InitiateRestorationEmpireActionFleetAction")]
[XmlType("InitiateRestorationEmpireActionFleetAction")]
public class InitiateRestorationEmpireActionFleetActionDefinition : InitiateTerraformationEmpireActionFleetActionDefinition
{
    public override StaticString NetPropertyName
    {
        get { return SimulationProperties.Fleet.NetRestorationProduction; }
    }

    public override bool CheckConstructibleTags(IConstructible constructible)
    {
        Tags tags = constructible.Tags;
        if (tags.Contains(InitiateTerraformationEmpireActionFleetActionDefinition.InvalidTag))
        {
            return false;
        }
        if (!tags.Contains(InitiateTerraformationEmpireActionFleetActionDefinition.DestroyedTag))
        {
            return false;
        }
        return true;
    }
}
