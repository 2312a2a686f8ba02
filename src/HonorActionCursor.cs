using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Cursor that resolves the hovered entity for an honour action and checks it can be executed.
/// </summary>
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

	/// <summary>
	/// Without parameters the action definition is cleared, so activation relies on a
	/// GuiHonorAction being passed first.
	/// </summary>
	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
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

	/// <summary>
	/// Allowed target kinds are tried in their listed order and the first kind that yields an
	/// entity wins.
	/// </summary>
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
					GalaxyStarSystemCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
					if (firstHoveredCursorTarget != null)
					{
						StarSystemNode starSystemNode = firstHoveredCursorTarget.GalaxyStarSystem.StarSystemNode;
						View.AssertNotNull(starSystemNode);
						IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
						View.AssertNotNull(service);
						foreach (ColonizedStarSystem current in service.GetValues(starSystemNode.NodePosition))
						{
							if (!current.Destroyed)
							{
								// The first non-destroyed colony is taken, but a later one
								// replaces it unless that one is Lost, so non-lost colonies are
								// preferred.
								if (gameEntity == null || current.State != StarSystemState.Lost)
								{
									gameEntity = current;
								}
							}
						}
					}
					break;
				}
			case HonorActionDefinition.HonorActionTarget.Fleet:
			case HonorActionDefinition.HonorActionTarget.Juggernaut:
				{
					GalaxyFleetCursorTarget firstHoveredCursorTarget2 = this.GetFirstHoveredCursorTarget<GalaxyFleetCursorTarget>(cursorTargets);
					if (firstHoveredCursorTarget2 != null)
					{
						Fleet fleet = firstHoveredCursorTarget2.GalaxyFleet.Fleet;
						// For a Juggernaut target only fleets carrying a juggernaut qualify; for
						// Fleet any fleet does.
						if (fleet.HasJuggernaut || honorActionTarget != HonorActionDefinition.HonorActionTarget.Juggernaut)
						{
							gameEntity = fleet;
						}
					}


					// A hovered docking slot overrides a fleet found directly above.
					DockingSlotCursorTarget firstHoveredCursorTarget3 = this.GetFirstHoveredCursorTarget<DockingSlotCursorTarget>(cursorTargets);
					if (firstHoveredCursorTarget3 != null)
					{
						List<Fleet> list = new List<Fleet>();
						for (int j = 0; j < firstHoveredCursorTarget3.GalaxyFleets.Count; j++)
						{
							Fleet fleet2 = firstHoveredCursorTarget3.GalaxyFleets[j].Fleet;
							if (fleet2.HasJuggernaut || honorActionTarget != HonorActionDefinition.HonorActionTarget.Juggernaut)
							{
								list.Add(fleet2);
							}
						}
						if (list.Count > 0)
						{
							// With several candidate fleets and selection handling on, a modal
							// window lets the player choose; null is returned and the click
							// finishes in OnFleetSelectionSelected.
							if (list.Count > 1 && handleMultipleFleetsSelection)
							{
								FleetSelectionModalWindow window = Gui.GuiService.GetWindow<FleetSelectionModalWindow>(true);
								window.Select = new FleetSelectionModalWindow.SelectionDelegate(this.OnFleetSelectionSelected);
								window.CheckValidity = new FleetSelectionModalWindow.ValidityTestDelegate(this.OnFleetSelectionValidityCheck);
								window.RestrictedFleets = list.AsReadOnly();
								Gui.GuiService.ShowWindow(window, false);
								return null;
							}
							gameEntity = list[0];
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
		IPlayerControllerRepositoryService service2 = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service2);
		Empire empire = service2.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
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
	/// Reports only the first failure reason, or null if execution failed without one.
	/// </summary>
	private bool OnFleetSelectionValidityCheck(Fleet fleet, out FailureInfo failureInfo)
	{
		failureInfo = null;
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(Gui.PlayerEmpire, new object[]
		{
			fleet
		});
		List<FailureInfo> list = new List<FailureInfo>();
		if (!this.EntityActionDefinition.CanBeExecuted(Gui.PlayerEmpire, entityActionContext, list, null))
		{
			failureInfo = ((list.Count <= 0) ? null : list[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// A null fleet means the selection was cancelled, so nothing is executed.
	/// </summary>
	private void OnFleetSelectionSelected(Fleet fleet)
	{
		if (fleet == null)
		{
			return;
		}
		this.FinalizeCursorClick(fleet);
	}
}
