/*
 * Galaxy cursor mode for placing a time bubble on a star system. Activation needs exactly one
 * parameter, whose string form becomes the bubble definition name, and it falls back to the plain
 * galaxy cursor outside galaxy view. Hovering checks the star system through the player's foreign
 * affairs department and shows the failure reasons. A left click on a valid system posts a
 * create-time-bubble order and switches back to the galaxy cursor, and a right click also switches
 * back.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class TimeBubbleCursor : GalaxyCursor
{
	private WeakReference<ICameraService> cameraService;

    private GalaxyViewCameraController cameraController;

    /// <summary>
    /// Reused buffer for failure reasons, cleared before each hover check.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public StaticString TimeBubbleDefinitionName { get; private set; }

	public override bool HasUserInstructions
	{
		get
		{
			return true;
		}
	}

	public override string UserInstructions
	{
		get
		{
			return Gui.Localize("%UserIntructionCaptionTimeBubbleTitle");
		}
	}

	/// <summary>
	/// Highlighting uses the same check as clicking, but without collecting failure reasons.
	/// </summary>
	public override bool ValidateHighlight(CursorTarget cursorTarget)
	{
		return this.GetValidTarget(new CursorTarget[]
		{
			cursorTarget
		}, null) != null;
	}

	public override bool ValidateSelection(CursorTarget cursorTarget)
	{
		return false;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			global::View.Assert(parameters.Length == 1);
			// Only the parameter's ToString result is kept, so any object with the right string
			// form works.
			this.TimeBubbleDefinitionName = (StaticString)parameters[0].ToString();
			global::View.AssertNotNull(this.TimeBubbleDefinitionName);
			this.cameraService = Services.GetServiceWeakRef<ICameraService>();
			global::View.Assert(this.cameraService.Target != null && this.cameraService.IsAlive);
            this.cameraController = this.cameraService.Target.CameraController as GalaxyViewCameraController;
            if (this.cameraController == null)
            {
                CursorService.ChangeCursor(typeof(GalaxyCursor), new object[] { this });
                return;
            }
        }
		else
		{
			// Deactivation drops the camera references and clears path data and failure infos, the
			// same cleanup that leaving a target does.
			this.cameraService = null;
            this.cameraController = null;
			IPathRendererService service = Services.GetService<IPathRendererService>();
			Game.AssertNotNull(service);
			service.ClearPathData();
			IGuiService service2 = Services.GetService<IGuiService>();
			Game.AssertNotNull(service2);
			service2.ClearFailureInfos();
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
	{
		if (mouseButton == MouseButton.Left)
		{
			// A click with no valid target does nothing and keeps the cursor active.
			GameNode validTarget = this.GetValidTarget(cursorTargets, null);
			if (validTarget != null)
			{
				IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
				global::View.AssertNotNull(service);
				// The order names the active player's empire, the definition and the target node's
				// GUID, and the cursor switches back right after posting it.
				Order order = new OrderCreateTimeBubble(service.ActivePlayerController.Empire.Index, this.TimeBubbleDefinitionName, validTarget.GUID);
				service.ActivePlayerController.PostOrder(order);
				CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
				{
					this
				});
			}
		}
		else if (mouseButton == MouseButton.Right)
		{
			CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
			{
				this
			});
		}
	}

	protected override void OnCursorEnter(CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);
		IGuiService service = Services.GetService<IGuiService>();
		Game.AssertNotNull(service);
		this.failureInfos.Clear();
		this.GetValidTarget(cursorTargets, this.failureInfos);
		// Failure infos are set even when the list stays empty, for example over empty space or
		// over a system that can take a bubble.
		service.SetFailureInfos(this.failureInfos);
	}

	protected override void OnCursorExit(CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);
		IPathRendererService service = Services.GetService<IPathRendererService>();
		Game.AssertNotNull(service);
		service.ClearPathData();
		IGuiService service2 = Services.GetService<IGuiService>();
		Game.AssertNotNull(service2);
		service2.ClearFailureInfos();
	}

	/// <summary>
	/// Returns true when the active player's empire knows the node at least at the Known visibility
	/// layer, and false for any lower layer.
	/// </summary>
	private bool CanSeeSystem(GameNode gameNode)
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		global::View.AssertNotNull(service);
		Empire empire = service.ActivePlayerController.Empire as Empire;
        global::View.AssertNotNull(empire);  
		if (gameNode.Visibility[empire] < EntityVisibility.Layer.Known)
		{
            return false;
        }
		return true;
	}

	/// <summary>
	/// Takes the first hovered star system target and returns its node only if the player empire's
	/// foreign affairs department allows a bubble there. Otherwise it returns null and adds the
	/// reasons to failureInfos when a list is given.
	/// </summary>
	private GameNode GetValidTarget(CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
	{
		GameNode galaxyNode = null;
		GalaxyStarSystemCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
		if (firstHoveredCursorTarget != null)
		{
			galaxyNode = firstHoveredCursorTarget.GalaxyStarSystem.Node;
		}
		if (galaxyNode == null)
		{
			return null;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		if (!departmentOfForeignAffairs.CanPlaceTimeBubble(galaxyNode, failureInfos))
		{
			return null;
		}
		return galaxyNode;
	}
}
