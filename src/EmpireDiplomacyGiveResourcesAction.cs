/*
 * On the server, pays the major empire the resource rewards defined for this action and can remove
 * population from the minor empire's home system. Each reward is evaluated against the major
 * empire's simulation object and posted as a resource transfer order. Population removal is a
 * separate order posted for the minor empire.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class EmpireDiplomacyGiveResourcesAction : EmpireDiplomaticAction
{
	public EmpireDiplomacyGiveResourcesAction()
		: base()
	{
	}

	public EmpireDiplomacyGiveResourcesAction(ulong entityActionID, EmpireDiplomacyGiveResourcesActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context)
		: base(entityActionID, definition, empire, context)
	{
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		EmpireDiplomacyGiveResourcesActionDefinition empireDiplomacyGiveResourcesActionDefinition = this.Definition as EmpireDiplomacyGiveResourcesActionDefinition;
		if (empireDiplomacyGiveResourcesActionDefinition.ResourceRewards != null && empireDiplomacyGiveResourcesActionDefinition.ResourceRewards.Length > 0)
		{
			InterpreterContext interpreterContext = new InterpreterContext();
			interpreterContext.Register(InterpreterContext.ContextName, this.Context_Empire.MajorEmpire.SimulationObject);
			for (int i = 0; i < empireDiplomacyGiveResourcesActionDefinition.ResourceRewards.Length; i++)
			{
				ICost cost = empireDiplomacyGiveResourcesActionDefinition.ResourceRewards[i];
				float value = cost.GetValue(interpreterContext);
				// A reward that evaluates to zero posts no order; for example, a formula giving 0
				// for this empire is skipped.
				if (value != 0f)
				{
					this.Context_Empire.MajorEmpire.PlayerControllers.Server.PostOrder(new OrderTransferResource(this.Context_Empire.MajorEmpire.Index, cost.ResourceName, value));
				}
			}
		}
		if (empireDiplomacyGiveResourcesActionDefinition.PopulationToDestroyCount != 0)
		{
			DepartmentOfTheInterior agency = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
			// The count is negated so the transfer removes population of the minor faction's major
			// affinity; for example, a count of 2 transfers -2.
			this.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(new OrderTransferPopulationOnSystem(this.Context_Empire.MinorEmpire.Index, agency.HomeSystem.GUID, this.Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, -empireDiplomacyGiveResourcesActionDefinition.PopulationToDestroyCount));
		}
		return true;
	}
}
