using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

/// <summary>
/// Child class EmpireDiplomaticActionDynamicCostDefinition of EmpireDiplomaticActionDefinition in which we overwrite the CostInterpreter method
/// in order to allow access and count of specific resources 
/// </summary>
[XmlRoot("EmpireDiplomaticActionDynamicCost")]
[XmlType("EmpireDiplomaticActionDynamicCost")]
public class EmpireDiplomaticActionDynamicCostDefinition : EmpireDiplomaticActionDefinition
{
		/// <summary>
		/// Name under which the relation trend is exposed to the cost interpreter; cost formulas in
		/// data refer to it by this string.
		/// </summary>
		public static StaticString Trend = "Trend";
		public static StaticString Relation = "Relation";

		/// <summary>
		/// Appends Trend and Relation to the base variables only when the context carries a minor
		/// and a major empire; for any other context the base variables are returned unchanged.
		/// </summary>
		public override KeyValuePair<StaticString, object>[] BuildCostInterpreterVariables(IEntityActionInitiator initiator, EntityActionContext context)
		{
				KeyValuePair<StaticString, object>[] interpreterVariables = base.BuildCostInterpreterVariables(initiator, context);

				// Now deal with the relation trend
				EntityActionContext_EmpireWithRelation contextActionEmpire = context as EntityActionContext_EmpireWithRelation;

				if (contextActionEmpire != null)
						return GetCostInterpreterVariables(contextActionEmpire.MinorEmpire, contextActionEmpire.MajorEmpire, interpreterVariables);

				return interpreterVariables;
		}


		/// <summary>
		/// Public so callers outside the cost check can build the same variables. It grows the
		/// array by two and always writes Trend into the second-to-last slot and Relation into the
		/// last. With three base variables the result holds five, with Trend at index 3 and
		/// Relation at index 4.
		/// </summary>
		public KeyValuePair<StaticString, object>[] GetCostInterpreterVariables(MinorEmpire minorEmpire, MajorEmpire majorEmpire, KeyValuePair<StaticString, object>[] interpreterVariables = null)
		{
				// When either empire is missing the input is returned as given, which may be null.
				if (minorEmpire == null || majorEmpire == null)
						return interpreterVariables;

				// Add a specific interpreter variables for the action, the trend right now
				if (interpreterVariables == null)
				{
						interpreterVariables = new KeyValuePair<StaticString, object>[2];
				}
				else
				{
						Array.Resize(ref interpreterVariables, interpreterVariables.Length + 2);
				}

				// Add a specific interpreter variables for the action, the trend right now
				DepartmentOfForeignAffairs doForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(doForeignAffairs);

				// Now update the trend value globally, make it float
				float trend = doForeignAffairs.GetMinorRelationTrend(majorEmpire);
				interpreterVariables[interpreterVariables.Length - 2] = new KeyValuePair<StaticString, object>(Trend, trend);

				// Now update the relation value of the empire we're trying to reach
				SimulationObjectWrapper relationSimulationObject = doForeignAffairs.GetMinorRelationSimulationWrapper(majorEmpire);
				Game.AssertNotNull(relationSimulationObject);

				// The whole simulation object is passed rather than a number, so cost formulas can
				// read any of its properties.
				interpreterVariables[interpreterVariables.Length - 1] = new KeyValuePair<StaticString, object>(Relation, relationSimulationObject.SimulationObject);

				return interpreterVariables;
		}


		/// <summary>
		/// Costs are only checked for contexts with a relation; any other context fails the cost
		/// check outright instead of falling back to the base check.
		/// </summary>
		protected override bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext = null, KeyValuePair<StaticString, object>[] interpreterVariables = null)
		{
				// Initialize the variable with the trend and the relation
				EntityActionContext_EmpireWithRelation contextActionEmpire = entityActionContext as EntityActionContext_EmpireWithRelation;
				if (contextActionEmpire != null)
				{
						// Use a helper function so we can call this from outside
						interpreterVariables = GetCostInterpreterVariables(contextActionEmpire.MinorEmpire, contextActionEmpire.MajorEmpire, interpreterVariables);
						return base.CheckCosts(costs, costResolutionContext, entityActionContext, interpreterVariables);
				}

				return false;
		}

}
