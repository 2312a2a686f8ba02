/*
 * Provides an entity-action cursor for honor actions. Activation takes a GuiHonorAction from the
 * first parameter and adopts its entity action definition. GetValidTarget turns hovered items into
 * a game entity, trying the allowed target kinds in the order the honor action definition lists
 * them and stopping at the first kind that yields an entity. The entity is returned only if the
 * definition can execute on it for the active empire. When several docked fleets qualify and
 * multi-fleet handling is requested, a selection window opens instead; its callbacks validate each
 * fleet and finish the click through FinalizeCursorClick.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class HonorActionCursor : EntityActionCursor
{
	public GuiHonorAction GuiHonorAction { get; private set; }

	public override string UserInstructions
	{
		get
		{
			return Gui.Localize("%UserIntructionCaptionHonorActionTitle", this.GuiHonorAction.Title);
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
		// The activate flag is not checked, so any call with parameters sets the action. A call
		// without parameters clears the definition but leaves GuiHonorAction as it was.
		if (parameters.Length > 0)
		{
			this.GuiHonorAction = (parameters[0] as GuiHonorAction);
			View.AssertNotNull(this.GuiHonorAction);
			this.EntityActionDefinition = this.GuiHonorAction.EntityActionDefinition;
		}
		else
		{
			this.EntityActionDefinition = null;
		}
	}

	protected override IGameEntity GetValidTarget(CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null, bool handleMultipleFleetsSelection = false)
	{
		IGameEntity gameEntity = null;
		for (int i = 0; i < this.GuiHonorAction.HonorActionDefinition.AllowedTargets.Length; i++)
		{
			HonorActionDefinition.HonorActionTarget honorActionTarget = this.GuiHonorAction.HonorActionDefinition.AllowedTargets[i];
			switch (honorActionTarget)
			{
			case HonorActionDefinition.HonorActionTarget.ColonizedStarSystem:
				{
					GalaxyStarSystemCursorTarget hoveredStarSystemTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
					if (hoveredStarSystemTarget != null)
					{
						StarSystemNode starSystemNode = hoveredStarSystemTarget.GalaxyStarSystem.StarSystemNode;
						View.AssertNotNull(starSystemNode);
						IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
						View.AssertNotNull(service);
						// Destroyed colonies are skipped. The first remaining colony is taken
						// whatever its state, and later ones replace it only when not Lost. As a
						// result, a non-Lost colony beats a Lost one, and among several non-Lost
						// colonies the last one wins.
						foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(starSystemNode.NodePosition))
						{
							if (!colonizedStarSystem.Destroyed)
							{
								if (gameEntity == null || colonizedStarSystem.State != StarSystemState.Lost)
								{
									gameEntity = colonizedStarSystem;
								}
							}
						}
					}
					break;
				}
			case HonorActionDefinition.HonorActionTarget.Fleet:
			case HonorActionDefinition.HonorActionTarget.Juggernaut:
				{
					GalaxyFleetCursorTarget hoveredFleetTarget = this.GetFirstHoveredCursorTarget<GalaxyFleetCursorTarget>(cursorTargets);
					if (hoveredFleetTarget != null)
					{
						Fleet fleet = hoveredFleetTarget.GalaxyFleet.Fleet;
						// A Juggernaut target requires the fleet to carry a juggernaut; a Fleet
						// target accepts any fleet.
						if (fleet.HasJuggernaut || honorActionTarget != HonorActionDefinition.HonorActionTarget.Juggernaut)
						{
							gameEntity = fleet;
						}
					}


					// The docking slot is checked after the hovered fleet, so a qualifying docked
					// fleet replaces the fleet result.
					DockingSlotCursorTarget hoveredDockingSlotTarget = this.GetFirstHoveredCursorTarget<DockingSlotCursorTarget>(cursorTargets);
					if (hoveredDockingSlotTarget != null)
					{
						List<Fleet> candidateFleets = new List<Fleet>();
						for (int j = 0; j < hoveredDockingSlotTarget.GalaxyFleets.Count; j++)
						{
							Fleet dockedFleet = hoveredDockingSlotTarget.GalaxyFleets[j].Fleet;
							if (dockedFleet.HasJuggernaut || honorActionTarget != HonorActionDefinition.HonorActionTarget.Juggernaut)
							{
								candidateFleets.Add(dockedFleet);
							}
						}
						if (candidateFleets.Count > 0)
						{
							// With more than one candidate and multi-fleet handling on, it opens
							// the selection window and returns null, so the click waits for the
							// player's pick. Otherwise the first candidate is used.
							if (candidateFleets.Count > 1 && handleMultipleFleetsSelection)
							{
								FleetSelectionModalWindow window = Gui.GuiService.GetWindow<FleetSelectionModalWindow>(true);
								window.Select = new FleetSelectionModalWindow.SelectionDelegate(this.OnFleetSelectionSelected);
								window.CheckValidity = new FleetSelectionModalWindow.ValidityTestDelegate(this.OnFleetSelectionValidityCheck);
								window.RestrictedFleets = candidateFleets.AsReadOnly();
								Gui.GuiService.ShowWindow(window, false);
								return null;
							}
							gameEntity = candidateFleets[0];
						}
					}
					break;
				}
			}
			if (gameEntity != null)
			{
				break;
			}
		}
		if (gameEntity == null)
		{
			return null;
		}
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(playerControllerRepository);
		Empire empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		// The chosen entity must still pass CanBeExecuted for the active empire. Reasons go to
		// failureInfos, which may be null.
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(empire, new object[]
		{
			gameEntity
		});
		if (!this.EntityActionDefinition.CanBeExecuted(empire, entityActionContext, failureInfos, null))
		{
			return null;
		}
		return gameEntity;
	}

	/// <summary>
	/// Used by the selection window for each fleet. It reports only the first failure reason, or
	/// null when execution fails without giving one.
	/// </summary>
	private bool OnFleetSelectionValidityCheck(Fleet fleet, out FailureInfo failureInfo)
	{
		failureInfo = null;
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(Gui.PlayerEmpire, new object[]
		{
			fleet
		});
		List<FailureInfo> executionFailures = new List<FailureInfo>();
		if (!this.EntityActionDefinition.CanBeExecuted(Gui.PlayerEmpire, entityActionContext, executionFailures, null))
		{
			failureInfo = ((executionFailures.Count <= 0) ? null : executionFailures[0]);
			return false;
		}
		return true;
	}

	private void OnFleetSelectionSelected(Fleet fleet)
	{
		// A null selection ends without finalizing the click.
		if (fleet == null)
		{
			return;
		}
		this.FinalizeCursorClick(fleet);
	}
}
