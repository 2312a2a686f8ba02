/*
 * Keeps every coordination request in a dictionary keyed by its GUID and is the only place that
 * creates, updates and destroys them. BindServices stores a weak reference to the game entity
 * repository and then publishes this object as the request service. Creation and destruction use
 * that reference to register and unregister requests when it is bound and still alive. The show
 * toggle is shared state: its setter pushes the forced-hidden flag to every stored request, and
 * CreateCoordinationRequest applies the same flag to each new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The coordination requests (map markers) the empires place for their allies, found by GUID. While
/// the player turns the requests off, every request is hidden.
/// </summary>
public class CoordinationRequestRepository : GameAncillary, ICoordinationRequestRepositoryService
{
	private readonly Dictionary<GameEntityGUID, CoordinationRequest> coordinationRequests = new Dictionary<GameEntityGUID, CoordinationRequest>();

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

	private bool showRequestToggle = true;

	public event EventHandler OnShowRequestToggleChange;

	public bool ShowRequestToggle
	{
		get
		{
			return this.showRequestToggle;
		}
		set
		{
			// Assigning the current value returns here, so stored requests are not touched again
			// and listeners hear only real changes.
			if (this.showRequestToggle == value)
			{
				return;
			}
			this.showRequestToggle = value;
			foreach (CoordinationRequest coordinationRequest in this.coordinationRequests.Values)
			{
				// The forced-hidden flag is the inverse of the toggle, so turning requests off
				// hides them and turning them on releases the force.
				coordinationRequest.SetForceHidden(!value);
			}
			if (this.OnShowRequestToggleChange != null)
			{
				this.OnShowRequestToggleChange(this, EventArgs.Empty);
			}
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// The base services are bound first; until the callback below runs, gameEntityRepository
		// stays null and create and destroy skip the repository.
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IGameEntityRepositoryService>(delegate(Cyrotor.WeakReference<IGameEntityRepositoryService> service)
		{
			this.gameEntityRepository = service;
		});
		// The repository offers itself as a service only after its own dependency has been
		// requested.
		serviceContainer.AddService<ICoordinationRequestRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Unbinding reverses the bind order: the service is withdrawn before the base services are
		// released.
		serviceContainer.RemoveService<ICoordinationRequestRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void SetRequestToggle(bool showRequests)
	{
		this.ShowRequestToggle = showRequests;
	}

	public CoordinationRequest GetCoordinationRequest(GameEntityGUID coordinationRequestGUID)
	{
		CoordinationRequest coordinationRequest;
		// For an unknown GUID, TryGetValue leaves the out variable at its default, so callers get
		// null rather than an exception.
		this.coordinationRequests.TryGetValue(coordinationRequestGUID, out coordinationRequest);
		return coordinationRequest;
	}

	/// <summary>
	/// With notify, the request is also registered with the game entity repository, whose change
	/// event lets the galaxy view show it.
	/// </summary>
	public CoordinationRequest CreateCoordinationRequest(GameEntityGUID coordinationRequestGUID, Empire empire, CoordinationRequest.CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message, bool notify)
	{
		if (!coordinationRequestGUID.IsValid)
		{
			throw new ArgumentException("A coordination request needs a valid GUID.", "coordinationRequestGUID");
		}
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		// A duplicate GUID is logged and the stored request is returned unchanged; the new empire,
		// type, position and message are ignored, and notify does not register it a second time.
		if (this.coordinationRequests.ContainsKey(coordinationRequestGUID))
		{
			global::Game.LogError("The coordination request #{0} is already registered.", new object[]
			{
				coordinationRequestGUID
			});
			return this.coordinationRequests[coordinationRequestGUID];
		}
		CoordinationRequest coordinationRequest = new CoordinationRequest(coordinationRequestGUID, empire.Index, galaxyPosition, requestType, message);
		if (this.Game != null)
		{
			coordinationRequest.LoadGame(this.Game);
		}
		// The new request takes the current toggle, so a request created while requests are turned
		// off starts hidden.
		coordinationRequest.SetForceHidden(!this.showRequestToggle);
		this.coordinationRequests.Add(coordinationRequestGUID, coordinationRequest);
		// Without notify, or when the repository is unbound or its target is gone, the request is
		// kept only in this dictionary.
		if (notify && this.gameEntityRepository != null && this.gameEntityRepository.Target != null)
		{
			this.gameEntityRepository.Target.Register(coordinationRequest);
		}
		return coordinationRequest;
	}

	public void UpdateCoordinationRequest(CoordinationRequest coordinationRequest, GalaxyPosition galaxyPosition, string message)
	{
		if (coordinationRequest == null)
		{
			throw new ArgumentNullException("coordinationRequest");
		}
		coordinationRequest.SetGalaxyPosition(galaxyPosition);
		coordinationRequest.SetMessage(message);
	}

	public void DestroyCoordinationRequest(CoordinationRequest coordinationRequest)
	{
		// Remove returns false for an unknown or already destroyed request, so a second destroy of
		// the same request does nothing and Release runs once.
		if (coordinationRequest == null || !this.coordinationRequests.Remove(coordinationRequest.GUID))
		{
			return;
		}
		if (this.gameEntityRepository != null && this.gameEntityRepository.Target != null)
		{
			this.gameEntityRepository.Target.Unregister(coordinationRequest.GUID);
		}
		coordinationRequest.Release();
	}

	protected override void Releasing()
	{
		// On release each stored request is released and the dictionary cleared; they are not
		// unregistered from the entity repository here.
		foreach (CoordinationRequest coordinationRequest in this.coordinationRequests.Values)
		{
			coordinationRequest.Release();
		}
		this.coordinationRequests.Clear();
		this.gameEntityRepository = null;
		base.Releasing();
	}
}
