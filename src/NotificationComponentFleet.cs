/*
 * Bind keeps both the fleet and its GUID, and it fails when the event carries no fleet. Only the
 * GUID is saved. After a load or Unbind, the Fleet property looks the GUID up again in the game
 * entity repository on first read, and it stays null while the GUID cannot be resolved.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The fleet an event is about, kept by GUID and found again on demand.
/// </summary>
public class NotificationComponentFleet : NotificationComponent
{
	private GameEntityGUID fleetGuid = GameEntityGUID.Zero;

	private Fleet fleet;

	public Fleet Fleet
	{
		get
		{
			if (this.fleet == null && this.fleetGuid != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (service != null && service.TryGetValue(this.fleetGuid, out gameEntity))
				{
					this.fleet = gameEntity as Fleet;
				}
			}
			return this.fleet;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		IEventOnFleet eventOnFleet = gameEvent as IEventOnFleet;
		this.fleet = (eventOnFleet != null) ? eventOnFleet.Fleet : null;
		this.fleetGuid = (this.fleet != null) ? this.fleet.GUID : GameEntityGUID.Zero;
		return this.fleet != null;
	}

	public override void Unbind()
	{
		this.fleet = null;
	}

	public override bool HasLocation()
	{
		// A destroyed fleet has no location to show, even if it can still be resolved.
		return this.Fleet != null && !this.Fleet.IsDestroyed;
	}

	public override void ShowLocation()
	{
		if (this.HasLocation())
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.Fleet);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.fleetGuid = serializer.SerializeElement<GameEntityGUID>("FleetGUID", this.fleetGuid);
	}
}
