/*
 * Planet construction definition that builds a TerraformPlanetEmpireLocalAction, taking every
 * check from the planet construction base.
 */
using System.Xml.Serialization;

[XmlType("TerraformPlanetEmpireLocalAction")]
[XmlRoot("TerraformPlanetEmpireLocalAction")]
public class TerraformPlanetEmpireLocalActionDefinition : PlanetConstructionEmpireLocalActionDefinition
{
	/// <summary>
	/// The context must be an initiated planet constructible and the initiator an Empire. The
	/// context is tested first, and each mismatch logs a warning and returns null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(context is EntityActionContext_InitiatedPlanetConstructible))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_InitiatedAction", new object[0]);
			return null;
		}
		if (!(initiator is Empire))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[0]);
			return null;
		}
		EntityAction entityAction = new TerraformPlanetEmpireLocalAction(entityActionID, this, initiator as Empire, context as EntityActionContext_InitiatedPlanetConstructible);
		return entityAction;
	}
}
