/*
 * Bind takes the controller from a curiosity event, or else the planet of a planet event, and
 * keeps its GUID beside it; an event that offers neither fails. The controller is found again from
 * the GUID through the game entity repository when needed, and HasLocation reports whether it can
 * be found. ShowLocation opens the star system management view of the controller's node.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// A curiosity found on a planet, with the effects it had; the planet is kept by GUID.
/// </summary>
public class NotificationCuriosityDiscovered : GuiNotification
{
	private GameEntityGUID curiosityControllerGuid = GameEntityGUID.Zero;

	private ICuriosityController curiosityController;

	public NotificationCuriosityDiscovered()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<CuriosityDiscoveredNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		this.CuriositiesEffectInfos = new List<CuriosityEffectInfo>();
	}

	// Kept in memory only: a loaded notification shows no effect list.
	public List<CuriosityEffectInfo> CuriositiesEffectInfos { get; private set; }

	public ICuriosityController CuriosityController
	{
		get
		{
			if (this.curiosityController == null && this.curiosityControllerGuid != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (service != null && service.TryGetValue(this.curiosityControllerGuid, out gameEntity))
				{
					this.curiosityController = gameEntity as ICuriosityController;
				}
			}
			return this.curiosityController;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return this.CuriosityController != null;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnCuriosity eventOnCuriosity = gameEvent as EventOnCuriosity;
		// Both casts are made because the event may match either case.
		IEventOnPlanet eventOnPlanet = gameEvent as IEventOnPlanet;
		// A curiosity event takes priority; if its curiosity is null, a planet event is used
		// instead.
		if (eventOnCuriosity != null && eventOnCuriosity.Curiosity != null)
		{
			this.curiosityController = eventOnCuriosity.Curiosity.CuriosityController;
		}
		else if (eventOnPlanet != null)
		{
			this.curiosityController = eventOnPlanet.Planet;
		}
		// The binding fails only when neither branch yields a controller.
		if (this.curiosityController == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		this.curiosityControllerGuid = this.curiosityController.GUID;
		EventCuriosityDiscovered eventCuriosityDiscovered = gameEvent as EventCuriosityDiscovered;
		// Only EventCuriosityDiscovered carries effect infos, and its list is kept as is; other
		// events give an empty list.
		this.CuriositiesEffectInfos = (eventCuriosityDiscovered != null) ? eventCuriosityDiscovered.CuriosityEffectInfos : new List<CuriosityEffectInfo>();
		return true;
	}

	public override void ShowLocation()
	{
		ICuriosityController controller = this.CuriosityController;
		// A controller without a node has no view to open.
		if (controller != null && controller.GetNode() != null)
		{
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(controller.GetNode().GUID);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the GUID is saved; the controller is resolved again after loading.
		this.curiosityControllerGuid = serializer.SerializeElement<GameEntityGUID>("CuriosityControllerGUID", this.curiosityControllerGuid);
	}
}
