/*
 * Defines an empire diplomatic action that runs over time and builds a GhostifyEmpireAction from
 * an Empire initiator and an EntityActionContext_EmpireWithRelation. Validation has two layers:
 * CheckInitiator requires the initiating empire to have ghost systems, and CanBeExecuted, after
 * the base checks pass, rejects a target minor empire that has no home system or whose home system
 * is under siege.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;


[XmlRoot("GhostifyEmpireAction")]
[XmlType("GhostifyEmpireAction")]
public class GhostifyEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
		#region Properties
		/// <summary>
		/// Returns true if the action is continuous, like a progressive siege order.
		/// </summary>
		public override bool ActionOverTime
		{
				get
				{
						// Always true, so actions built from this definition are continuous rather
						// than resolved at once.
						return true;
				}
		}

		#endregion
		#region Entity Action
		public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
		{
				// Both type checks return null instead of throwing, so callers must handle a
				// missing action.
				if (!(initiator is Empire))
				{
						Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
						return null;
				}

				if (!(context is EntityActionContext_EmpireWithRelation))
				{
						Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[] { });
						return null;
				}

				GhostifyEmpireAction dipAction = new GhostifyEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
				return dipAction;
		}

		#endregion

		#region Descriptor Validation
		public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
		{
				if (!base.CanBeExecuted(initiator, context, failureInfos, flag))
						return false;

				EntityActionContext_EmpireWithRelation contextAction = context as EntityActionContext_EmpireWithRelation;

				// When the context is not an EntityActionContext_EmpireWithRelation, these extra
				// checks are skipped and the base result stands.
				if (contextAction != null)
				{
						Empire targetEmpire = contextAction.MinorEmpire;

						// Check the target empire has the system 
						DepartmentOfTheInterior doi = targetEmpire.GetAgency<DepartmentOfTheInterior>();
						Game.AssertNotNull(doi);

						// A target without a home system fails without adding any failure info.
						if (doi.HomeSystem == null)
								return false;

						// Check the home system is not under siege
						if (doi.HomeSystem.IsUnderSiege)
						{
								FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
								return false;
						}
				}

				return true;
		}
		#endregion

		#region Initiator Validation
		/// <summary>
		/// Initiator must have at least one ghost system.
		/// </summary>
		protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
		{
				if (!base.CheckInitiator(initiator, failureInfos, flag))
						return false;

				Empire empire = initiator as Empire;
				Game.AssertNotNull(empire);

				if (!empire.HasGhostSystems)
				{
						// This failure is reported with ConstructionFlags.Discard, not a
						// FailureFlags value.
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
				}

				return true;
		}
		#endregion
}
