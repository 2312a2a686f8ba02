/*
 * Defines an empire-local action that reduces an anomaly on a planet, reusing the
 * planet-construction context building and checks of its base class. The action is created only
 * for an Empire initiator with an initiated planet-constructible context. NetPropertyName points
 * at the fleet's NetAnomalyReductionProduction property.
 */
using System.Xml.Serialization;
using Cyrotor;


[XmlRoot("ReduceAnomalyEmpireLocalAction")]
[XmlType("ReduceAnomalyEmpireLocalAction")]
public class ReduceAnomalyEmpireLocalActionDefinition : PlanetConstructionEmpireLocalActionDefinition
{
	#region Properties

	public StaticString NetPropertyName
	{
		get { return SimulationProperties.Fleet.NetAnomalyReductionProduction; }
	}

	#endregion

	#region Overrides

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// Context and initiator types are both required, and either mismatch logs a warning and
		// returns null.
		if (!(context is EntityActionContext_InitiatedPlanetConstructible))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_InitiatedAction");
			return null;
		}

		if (!(initiator is Empire))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
			return null;
		}

		EntityAction entityAction = new ReduceAnomalyEmpireLocalAction(entityActionID, this, (Empire)initiator, (EntityActionContext_InitiatedPlanetConstructible)context);
		return entityAction;
	}

	#endregion
}
