using System;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System.Xml.Serialization;

using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The population and fleet counts are stored on the definition so they are read from and kept in
/// the XML data.
/// </summary>
[XmlRoot("EmpireDiplomaticGivePopulationAsShipAction")]
[XmlType("EmpireDiplomaticGivePopulationAsShipAction")]
public class EmpireDiplomaticGivePopulationAsShipActionDefinition : EmpireDiplomaticActionDefinition
{
	// Needed to get this property here, as well as in the EmpireDiplomaticGivePopulationAsShipAction class, so 
	// we make sure that the process has correct consistency. Indeed, the validation method of the base EmpireDiplomaticActionDefinition
	// class accepts DipActions whose EntityActionContext are of type EntityActionContext_EmpireWithRelation
	// so in case we'd keep the property only in the action and not in the actionDefinition we'd get a broken XML and lose data
	#region Properties
	[XmlAttribute("PopulationCount")]
	public int PopulationCount { get; set; }

	[XmlAttribute("FleetCount")]
	public int FleetCount { get; set; }

	#endregion
	#region Entity Action
	/// <summary>
	/// Returns null with a warning if the initiator is not an Empire or the context has no
	/// relation. The second warning names the initiator even though it is the context that failed.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Empire))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
			return null;
		}

		if(!(context is EntityActionContext_EmpireWithRelation))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
			return null;
		}

		EmpireDiplomaticGivePopulationAsShipAction dipAction = new EmpireDiplomaticGivePopulationAsShipAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
		return dipAction;
	}

	/// <summary>
	/// Repeating the action needs the base rule, a minor empire with a home system, and more than
	/// one migrable population there. A count of exactly 1 blocks it.
	/// </summary>
	public override bool CanBeExecutedMultipleTimes(EntityActionContext context)
	{
		if (!base.CanBeExecutedMultipleTimes(context))
			return false;

		// Reimplement - check the empire can at least migrate once!
		EntityActionContext_EmpireWithRelation contextAction = context as EntityActionContext_EmpireWithRelation;

		if (contextAction == null || contextAction.MinorEmpire == null)
			return false;

		DepartmentOfTheInterior doInterior = contextAction.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
		if (doInterior.HomeSystem == null || doInterior.HomeSystem.MigrablePopulationCount <= 1)
			return false;

		return true;
	}


	#endregion
}
