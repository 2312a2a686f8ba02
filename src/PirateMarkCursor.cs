/*
 * Provides an entity-action cursor that targets star systems with the pirate attack-system
 * diplomatic action, loaded on activation and cleared on deactivation. GetValidTarget builds the
 * action context for the active empire and the hovered node. It returns the node only when the
 * action can execute, and any reasons go into the caller's failureInfos.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class PirateMarkCursor : EntityActionCursor
{
	public override string UserInstructions
	{
		get
		{
			return Gui.Localize("%UserIntructionCaptionPirateMarkTitle", new object[0]);
		}
	}

	protected override uint OnClickSoundTag
	{
		get
		{
			return 2635548046u;
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			this.EntityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
		}
		else
		{
			this.EntityActionDefinition = null;
		}
	}

	protected override IGameEntity GetValidTarget(CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null, bool handleMultipleFleetsSelection = false)
	{
		// Only the first hovered star system counts; hovering a fleet or anything else yields
		// null.
		GalaxyStarSystemCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
		if (firstHoveredCursorTarget == null)
		{
			return null;
		}
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);
		Empire empire = service.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		StarSystemNode starSystemNode = firstHoveredCursorTarget.GalaxyStarSystem.StarSystemNode;
		View.AssertNotNull(starSystemNode);
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(empire, new object[]
		{
			starSystemNode
		});
		if (!this.EntityActionDefinition.CanBeExecuted(empire, entityActionContext, failureInfos, null))
		{
			return null;
		}
		return starSystemNode;
	}
}
