/*
 * Builds and vets pirate-mark actions from a definition read from XML. BuildEntityActionContext
 * wraps a star system passed as the first parameter, and CheckContext decides whether that context
 * can be used. BuildEntityAction then creates the action with the Duration attribute. CheckContext
 * runs its own tests first and passes to the base checks only when all of them pass.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A pirate mark's data: bought against a star system another empire holds, it lasts its duration in
/// turns; an empire has one mark at a time.
/// </summary>
[XmlRoot("AttackSystemPirateDiplomaticAction"), XmlType("AttackSystemPirateDiplomaticAction")]
public class AttackSystemPirateDiplomaticActionDefinition : PirateDiplomaticActionDefinition
{
	[XmlAttribute("Duration")]
	public int Duration { get; set; }

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// A missing, empty or non-StarSystemNode parameter list still yields a context, only one
		// without a star system, which CheckContext then discards.
		StarSystemNode starSystemNode = (parameters != null && parameters.Length > 0) ? parameters[0] as StarSystemNode : null;
		return (starSystemNode != null) ? new EntityActionContext_StarSystemNode(starSystemNode) : new EntityActionContext_StarSystemNode();
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Empire empire = initiator as Empire;
		EntityActionContext_StarSystemNode starSystemNodeContext = context as EntityActionContext_StarSystemNode;
		// Null when the initiator is not an Empire or the context is of another kind.
		return (empire != null && starSystemNodeContext != null) ? new AttackSystemPirateDiplomaticAction(entityActionID, this, empire, starSystemNodeContext, this.Duration) : null;
	}

	// Without a star system (as the pirate diplomacy window asks) the mark is left out; the mark cursor targets one.
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		EntityActionContext_StarSystemNode starSystemNodeContext = context as EntityActionContext_StarSystemNode;
		if (starSystemNodeContext == null || starSystemNodeContext.StarSystemNode == null)
		{
			FailureInfo.Add(FailureInfo.DiscardFlag, failureInfos);
			return false;
		}
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Empire empire = initiator.GetEmpire() as Empire;
		// An initiator with no Empire fails here with the same flag as one whose mark is still
		// active.
		if (empire == null || piratesManagementService.GetActivePirateMark(empire.Index) != null)
		{
			FailureInfo.Add(FailureFlags.TargetAlreadyMarked, failureInfos);
			return false;
		}
		ColonizedStarSystem target;
		// Fails when no colony sits at that position, or when it belongs to the marking empire
		// itself or to the pirates.
		if (!Services.GetService<IColonizedStarSystemRepositoryService>().TryGetColony(starSystemNodeContext.StarSystemNode.NodePosition, out target) || target.Empire == empire || target.Empire == piratesManagementService.PirateEmpire)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
			return false;
		}
		return base.CheckContext(initiator, context, failureInfos);
	}
}
