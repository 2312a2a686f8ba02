/*
 * Turns the galaxy cursor into a tool for placing coordination requests. On activation it takes a
 * request type from the first parameter and looks up the camera, request, layer and alliance
 * services. A left click projects the mouse onto the galaxy plane and posts an order that creates
 * a request of that type at that point. The cursor hands back to the normal galaxy cursor after a
 * click, when the request toggle is turned off, when the layer changes to one where the labels
 * window cannot show requests, or when the player's empire has no alliance.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

public class CoordinationRequestCursor : GalaxyCursor
{
	/// <summary>
	/// The setter moves the event handler from the old service to the new one. Assigning null only
	/// detaches it, and deactivation does this so a released cursor stops reacting to toggle
	/// changes.
	/// </summary>
	public ICoordinationRequestRepositoryService RequestService
	{
		get
		{
			return this.privateRequestService;
		}
		set
		{
			if (this.privateRequestService != null)
			{
				this.privateRequestService.OnShowRequestToggleChange -= this.PrivateRequestService_OnShowRequestToggleChange;
			}
			this.privateRequestService = value;
			if (this.privateRequestService != null)
			{
				this.privateRequestService.OnShowRequestToggleChange += this.PrivateRequestService_OnShowRequestToggleChange;
			}
		}
	}

	public ILayerService LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		set
		{
			if (this.privateLayerService != null)
			{
				this.privateLayerService.LayerDescriptorChanged -= this.PrivateLayerService_LayerDescriptorChanged;
			}
			this.privateLayerService = value;
			if (this.privateLayerService != null)
			{
				this.privateLayerService.LayerDescriptorChanged += this.PrivateLayerService_LayerDescriptorChanged;
			}
		}
	}

	public IAllianceRepositoryService AllianceRepositeryService
	{
		get
		{
			return this.privateAllianceRepositeryService;
		}
		set
		{
			if (this.privateAllianceRepositeryService != null)
			{
				this.privateAllianceRepositeryService.OnAllianceCollectionChange -= this.PrivateAllianceRepositeryService_OnAllianceCollectionChange;
			}
			this.privateAllianceRepositeryService = value;
			if (this.privateAllianceRepositeryService != null)
			{
				this.privateAllianceRepositeryService.OnAllianceCollectionChange += this.PrivateAllianceRepositeryService_OnAllianceCollectionChange;
			}
		}
	}

	/// <summary>
	/// This is Undefined after deactivation. A left click posts an order only when it holds another
	/// value.
	/// </summary>
	public CoordinationRequest.CoordinationRequestType RequestType { get; private set; }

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
			return Gui.Localize("%CoordinationToolsUserIntructionCaptionCoordinationRequestTitle");
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		Vector3 mousePositionInCameraView = Input.mousePosition;
		if (this.cameraService.Target.CameraController is GalaxyViewCameraController)
		{
			Vector3 worldPosition = (this.cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(mousePositionInCameraView, null);
		}
	}

	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	/// <summary>
	/// The toggles in the end-turn window's request list are reset before switching. The cursor
	/// passes itself as the galaxy cursor's parameter.
	/// </summary>
	public void SwitchToGalaxyCursor()
	{
		EndTurnWindow window = global::Gui.GuiService.GetWindow<EndTurnWindow>(true);
		if (window != null && window.RequestsListPanel != null)
		{
			window.RequestsListPanel.ResetToggles();
		}
		CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
		{
			this
		});
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			// The type is compared exactly, so a parameter of any other type leaves RequestType
			// unchanged.
			if (parameters.Length >= 1 && parameters[0].GetType() == typeof(CoordinationRequest.CoordinationRequestType))
			{
				this.RequestType = (CoordinationRequest.CoordinationRequestType)parameters[0];
			}
			this.cameraService = Services.GetServiceWeakRef<ICameraService>();
			Gui.Assert(this.cameraService.Target != null && this.cameraService.IsAlive, null, 0);
			// Assigning through the properties subscribes each handler as the service arrives.
			this.RequestService = Services.GetService<ICoordinationRequestRepositoryService>();
			Gui.AssertNotNull(this.privateRequestService);
			this.LayerService = Services.GetService<ILayerService>();
			this.AllianceRepositeryService = Services.GetService<IAllianceRepositoryService>();
			// Without a galaxy view camera controller no world position can be computed, so the
			// cursor switches straight back to the galaxy cursor.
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
			// Nulling the service properties through their setters removes their event handlers.
			this.cameraService = null;
			this.RequestService = null;
			this.LayerService = null;
			this.RequestType = CoordinationRequest.CoordinationRequestType.Undefined;
		}
	}

	/// <summary>
	/// With a galaxy view camera, a left click ends the cursor whether or not an order was posted.
	/// With another camera controller, a left click does nothing. A right click always ends the
	/// cursor.
	/// </summary>
	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		bool shouldExitCursor = false;
		if (mouseButton == MouseButton.Left)
		{
			if (this.cameraService.Target.CameraController is GalaxyViewCameraController)
			{
				if (this.RequestType != CoordinationRequest.CoordinationRequestType.Undefined)
				{
					Vector3 mousePositionInCameraView = Input.mousePosition;
					// The mouse position is projected from screen space onto the galaxy's world
					// plane, and that point becomes the request's GalaxyPosition.
					Vector3 position = this.cameraController.InterpolateMousePositionOnWorldPlane(mousePositionInCameraView, null);
					GalaxyPosition requestPosition = new GalaxyPosition(position);
					// The order carries the player empire's index, the chosen type, the position
					// and an empty string.
					OrderCreateCoordinationRequest order = new OrderCreateCoordinationRequest(Gui.PlayerEmpire.Index, this.RequestType, requestPosition, string.Empty);
					Gui.GetActivePlayerController().PostOrder(order);
				}
				shouldExitCursor = true;
			}
		}
		else if (mouseButton == MouseButton.Right)
		{
			shouldExitCursor = true;
		}
		if (shouldExitCursor)
		{
			this.SwitchToGalaxyCursor();
		}
	}

	private void PrivateLayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		CoordinationRequestLabelsWindow window = global::Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
		// The CurrentCursor check stops an event that arrives while another cursor is active from
		// forcing a switch.
		if (window != null && !window.CanShowRequestsDependingOnLayer(e.TargetLayerDescriptor) && CursorService.CurrentCursor is CoordinationRequestCursor)
		{
			this.SwitchToGalaxyCursor();
		}
	}

	private void PrivateRequestService_OnShowRequestToggleChange(object sender, EventArgs e)
	{
		// This reacts only when the toggle has gone off and this cursor is the current one.
		if (this.RequestService != null && !this.RequestService.ShowRequestToggle && CursorService.CurrentCursor is CoordinationRequestCursor)
		{
			this.SwitchToGalaxyCursor();
		}
	}

	private void PrivateAllianceRepositeryService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// The cursor is left when FindAllianceOf returns null for the player's empire, that is,
		// when the empire has no alliance in the repository.
		if (this.AllianceRepositeryService != null && this.AllianceRepositeryService.FindAllianceOf(Gui.PlayerEmpire) == null && CursorService.CurrentCursor is CoordinationRequestCursor)
		{
			this.SwitchToGalaxyCursor();
		}
	}

	private Cyrotor.WeakReference<ICameraService> cameraService;

	private ICoordinationRequestRepositoryService privateRequestService;

	private ILayerService privateLayerService;

	private IAllianceRepositoryService privateAllianceRepositeryService;

	private Vector3 originPosition;

	private int originStatusColorIndex;

	private GalaxyViewCameraController cameraController;
}
