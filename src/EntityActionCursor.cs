/*
 * Base for cursors that aim an entity action at a game entity. Subclasses supply GetValidTarget
 * and the click sound, and the base handles activation, hover feedback and clicks. Entering a
 * target collects failure reasons into the GUI, and leaving clears them. A left click on a valid
 * target builds an action context for the active player's empire, posts an OrderEntityAction if
 * the action can be executed, plays the click sound and returns to the galaxy cursor. A right
 * click returns immediately.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;

public abstract class EntityActionCursor : GalaxyCursor
{
	protected abstract uint OnClickSoundTag { get; }

	public EntityActionDefinition EntityActionDefinition { get; protected set; }

	public override bool HasUserInstructions
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Highlighting follows target validity. The single target is wrapped in an array, and no
	/// failure reasons are collected.
	/// </summary>
	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return null != this.GetValidTarget(new Cyrotor.Unity.View.CursorTarget[]
		{
			cursorTarget
		}, null, false);
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			// The definition is reset to this reference on each activation, and subclasses can
			// replace it through the protected setter.
			this.EntityActionDefinition = global::EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
			this.cameraService = Services.GetServiceWeakRef<ICameraService>();
			View.Assert(this.cameraService.Target != null && this.cameraService.IsAlive, null, 0);
			this.cameraController = (this.cameraService.Target.CameraController as GalaxyViewCameraController);
			if (this.cameraController == null)
			{
				CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
				{
					this
				});
				return;
			}
		}
		else
		{
			this.cameraService = null;
			this.cameraController = null;
			IGuiService service = Services.GetService<IGuiService>();
			Game.AssertNotNull(service);
			// Deactivation clears any failure infos shown while hovering.
			service.ClearFailureInfos();
		}
		// This sound plays on deactivation and on an activation that keeps the cursor. An
		// activation that switches away returns before reaching it.
		Gui.PlaySound(3747960307u);
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		if (mouseButton == MouseButton.Right)
		{
			CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
			{
				this
			});
			return;
		}
		if (mouseButton == MouseButton.Left)
		{
			// handleMultipleFleetsSelection is true only here. Hover and highlight pass false.
			IGameEntity validTarget = this.GetValidTarget(cursorTargets, null, true);
			if (validTarget == null)
			{
				return;
			}
			this.FinalizeCursorClick(validTarget);
		}
	}

	protected void FinalizeCursorClick(IGameEntity target)
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(service);
		Empire empire = service.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(empire, new object[]
		{
			target
		});
		// When the action cannot be executed, the click does nothing and the cursor stays active.
		if (!this.EntityActionDefinition.CanBeExecuted(empire, entityActionContext, null, null))
		{
			return;
		}
		Cyrotor.Unity.Game.Orders.Order order = new OrderEntityAction(empire.Index, this.EntityActionDefinition, empire, entityActionContext);
		service.ActivePlayerController.PostOrder(order);
		Gui.PlaySound(this.OnClickSoundTag);
		CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
		{
			this
		});
	}

	protected override void OnCursorEnter(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);
		IGuiService alert = Services.GetService<IGuiService>();
		Game.AssertNotNull(alert);
		// The list is reused between hovers, and clearing it first keeps the previous target's
		// reasons out.
		this.failureInfos.Clear();
		this.GetValidTarget(cursorTargets, this.failureInfos, false);
		alert.SetFailureInfos(this.failureInfos);
	}

	protected override void OnCursorExit(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);
		IGuiService service = Services.GetService<IGuiService>();
		Game.AssertNotNull(service);
		service.ClearFailureInfos();
	}

	protected abstract IGameEntity GetValidTarget(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null, bool handleMultipleFleetsSelection = false);

	private Cyrotor.WeakReference<ICameraService> cameraService;

	private GalaxyViewCameraController cameraController;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
