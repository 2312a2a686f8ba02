/*
 * Keeps the game's list of active wars and handles creating, looking up, destroying and advancing
 * them each turn. CreateWarInstance builds a WarInstance from attacker and defender descriptors
 * and registers it in both the local list and the game entity repository. DestroyWarInstance
 * undoes both registrations before disposing the war. Register and Unregister raise
 * OnWarCollectionChange, and ForceTruce state changes come back through
 * NotifyForceTruceStateChanged to be re-raised as OnForceTruceStateChanged. The client end-of-turn
 * step ticks cooldowns, exhaust and duration, while the server begin-turn step posts automatic
 * refusals for force truces left unanswered. BindServices must run before any call that uses the
 * entity repository or the event service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;


/// <summary>
/// Also enumerable, so callers can foreach over the registered wars in list order.
/// </summary>
public class DiplomaticWarManager : GameAncillary, IDiplomaticWarRepositoryService, IDiplomaticWarRepositoryControl, IService, IRepositoryService<WarInstance>, IEnumerable<WarInstance>, IEnumerable
{
	/// <summary>
	/// Filled in by BindServices and dropped in Releasing.
	/// </summary>
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

	private Cyrotor.WeakReference<IEventService> eventService;

	/// <summary>
	/// Cached server player controller. Read it through the PlayerController property, which looks
	/// it up on first use.
	/// </summary>
	private PlayerController playerController;

	/// <summary>
	/// Registered wars in registration order. SerializeElements replaces this list wholesale when a
	/// save is read.
	/// </summary>
	private List<WarInstance> warInstances = new List<WarInstance>();

	public event CollectionChangeEventHandler OnWarCollectionChange;

	public event EventHandler<ForceTruceStateChangedEventArgs> OnForceTruceStateChanged;

	public DiplomaticWarManager()
	{
	}

	/// <summary>
	/// Runs after deserialization. Each war rebinds its internal references to the loaded game and
	/// is registered with the entity repository, so wars read from the save can also be found
	/// there. It yields nothing, so it finishes in one step.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarInstance warInstance = this.warInstances[i];
			warInstance.LoadGame(game);
			this.gameEntityRepository.Target.Register(warInstance);
		}
		yield break;
	}

	/// <summary>
	/// Null input throws. A duplicate is only logged and ignored, so no second collection-change
	/// event is raised.
	/// </summary>
	public void Register(WarInstance instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}
		if (this.warInstances.Contains(instance))
		{
			global::Game.LogError("the instance is already registeres.", new object[0]);
			return;
		}
		this.warInstances.Add(instance);
		this.NotifyWarInstanceCollectionChanged(instance, CollectionChangeAction.Add);
	}

	/// <summary>
	/// Mirrors Register: null throws, and an unknown instance is logged and ignored. The Remove
	/// event fires only for an instance that was actually in the list.
	/// </summary>
	public void Unregister(WarInstance instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}
		if (!this.warInstances.Contains(instance))
		{
			global::Game.LogError("The instance is not registered.", new object[0]);
			return;
		}
		this.warInstances.Remove(instance);
		this.NotifyWarInstanceCollectionChanged(instance, CollectionChangeAction.Remove);
	}

	public bool TryGetWarInstance(GameEntityGUID guid, out WarInstance warInstance)
	{
		warInstance = this.GetWarInstance(guid);
		return warInstance != null;
	}

	/// <summary>
	/// Linear scan comparing GUIDs that returns the first match, or null if none is found.
	/// </summary>
	public WarInstance GetWarInstance(GameEntityGUID guid)
	{
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			if (this.warInstances[i].GUID == guid)
			{
				return this.warInstances[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the first war in which both empires take part on different sides. Example: if empire A
	/// attacks and empire B defends, the roles are Attacker and Defender, so that war is returned.
	/// Two co-attackers, or an empire with Role.None, are skipped. Passing the same empire twice
	/// never matches because its two roles are equal.
	/// </summary>
	public bool TryGetWarInstanceOpposingEmpires(Empire empire, Empire otherEmpire, out WarInstance warInstance)
	{
		warInstance = null;
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarGroup.Role empireRole = this.warInstances[i].GetRole(empire);
			WarGroup.Role otherEmpireRole = this.warInstances[i].GetRole(otherEmpire);
			if (empireRole != WarGroup.Role.None && otherEmpireRole != WarGroup.Role.None && empireRole != otherEmpireRole)
			{
				warInstance = this.warInstances[i];
				return true;
			}
		}
		return false;
	}

	public IEnumerator<WarInstance> GetEnumerator()
	{
		return this.warInstances.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	/// <summary>
	/// Attackers are added first, and each gets the war points from its descriptor through
	/// TransferWarPoints. Each defender is then added, given its points, and reported to the
	/// attacker group through OnOpponentEmpireAdded. Descriptor EmpireIndex values index directly
	/// into Game.Empires.
	/// </summary>
	WarInstance IDiplomaticWarRepositoryControl.CreateWarInstance(GameEntityGUID guid, List<WarEmpireDescriptor> attackerEmpireDescriptors, List<WarEmpireDescriptor> defenderEmpireDescriptors)
	{
		WarInstance warInstance = new WarInstance(guid);
		for (int attackerIndex = 0; attackerIndex < attackerEmpireDescriptors.Count; ++attackerIndex)
		{
			Empire attackerEmpire = this.Game.Empires[attackerEmpireDescriptors[attackerIndex].EmpireIndex];
			WarEmpire attackerWarEmpire = warInstance.AttackerGroup.AddEmpire(attackerEmpire);
			attackerWarEmpire.TransferWarPoints(attackerEmpireDescriptors[attackerIndex]);
		}
		for (int defenderIndex = 0; defenderIndex < defenderEmpireDescriptors.Count; ++defenderIndex)
		{
			Empire defenderEmpire = this.Game.Empires[defenderEmpireDescriptors[defenderIndex].EmpireIndex];
			WarEmpire defenderWarEmpire = warInstance.DefenderGroup.AddEmpire(defenderEmpire);
			defenderWarEmpire.TransferWarPoints(defenderEmpireDescriptors[defenderIndex]);
			warInstance.AttackerGroup.OnOpponentEmpireAdded(defenderWarEmpire);
		}
		// Registered in both the local list (raising the Add event) and the game entity
		// repository. DestroyWarInstance with autoUnregister undoes both.
		this.Register(warInstance);
		this.gameEntityRepository.Target.Register(warInstance);
		return warInstance;
	}

	/// <summary>
	/// An unknown GUID yields null from GetWarInstance, which makes the overload below throw
	/// ArgumentNullException.
	/// </summary>
	void IDiplomaticWarRepositoryControl.DestroyWarInstance(GameEntityGUID guid, bool autoUnregister)
	{
		((IDiplomaticWarRepositoryControl)this).DestroyWarInstance(this.GetWarInstance(guid), autoUnregister);
	}

	void IDiplomaticWarRepositoryControl.DestroyWarInstance(WarInstance warInstance, bool autoUnregister)
	{
		if (warInstance == null)
		{
			throw new ArgumentNullException("warInstance");
		}
		// With autoUnregister false, the caller must remove the war from both repositories itself.
		// The instance is disposed either way.
		if (autoUnregister)
		{
			this.gameEntityRepository.Target.Unregister(warInstance);
			this.Unregister(warInstance);
		}
		warInstance.Dispose();
	}

	/// <summary>
	/// Per-turn upkeep for every registered war: both groups' force truce cooldowns tick down, war
	/// point trends feed war exhaust, and the duration grows by one.
	/// </summary>
	void IDiplomaticWarRepositoryControl.OnClientEndTurn()
	{
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarInstance warInstance = this.warInstances[i];
			global::Game.AssertNotNull(warInstance);
			warInstance.AttackerGroup.DecrementForceTruceCooldown();
			warInstance.DefenderGroup.DecrementForceTruceCooldown();
			warInstance.ApplyWarPointsTrendsOnWarExhaust();
			warInstance.Duration++;
		}
		// Once every war is updated, truces that reached Finished are detached, so later turns no
		// longer see a finished truce on the war.
		for (int j = this.warInstances.Count - 1; j >= 0; j--)
		{
			if (this.warInstances[j].ForceTruce != null && this.warInstances[j].ForceTruce.CurrentState == ForceTruce.State.Finished)
			{
				this.warInstances[j].ForceTruce = null;
			}
		}
	}

	/// <summary>
	/// A proposed truce not answered in time is refused by posting an order through the server
	/// player controller, so the refusal goes through the normal order path.
	/// </summary>
	void IDiplomaticWarRepositoryControl.OnServerBeginTurn()
	{
		global::Game.AssertNotNull(this.PlayerController);
		int turn = this.Game.Turn;
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarInstance warInstance = this.warInstances[i];
			global::Game.AssertNotNull(warInstance);
			if (warInstance.ForceTruce != null && warInstance.ForceTruce.CurrentState == ForceTruce.State.Proposed)
			{
				// Example: a truce proposed on turn 10 with TurnsToAnswer 1 gets its refusal order
				// on turn 12, the first turn greater than 11. Turns 10 and 11 leave it open.
				if (turn > warInstance.ForceTruce.TurnAtTheBeginningAtProposal + ForceTruce.TurnsToAnswer)
				{
					Cyrotor.Unity.Game.Orders.Order order = new OrderAnswerForceTruce(warInstance, ForceTruce.State.Refused);
					this.PlayerController.PostOrder(order);
				}
			}
		}
	}

	/// <summary>
	/// Called by ForceTruce.TryChangeState after each state change. Listeners receive the truce
	/// itself and read its new CurrentState.
	/// </summary>
	void IDiplomaticWarRepositoryControl.NotifyForceTruceStateChanged(ForceTruce forceTruce)
	{
		if (forceTruce == null)
		{
			throw new ArgumentNullException("forceTruce");
		}
		if (this.OnForceTruceStateChanged != null)
		{
			this.OnForceTruceStateChanged(this, new ForceTruceStateChangedEventArgs(forceTruce));
		}
	}

	private void NotifyWarInstanceCollectionChanged(WarInstance warInstance, CollectionChangeAction action)
	{
		if (this.OnWarCollectionChange != null)
		{
			this.OnWarCollectionChange(this, new CollectionChangeEventArgs(action, warInstance));
		}
	}

	/// <summary>
	/// On load this replaces warInstances with the list read from the save. The items still need
	/// LoadGame before they refer to live empires.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.warInstances = serializer.SerializeElement<WarInstance>("WarInstances", this.warInstances, "WarInstance");
	}

	/// <summary>
	/// Lazily resolves the controller with id "server". While the game or the service is missing it
	/// returns null and tries again on the next access.
	/// </summary>
	private PlayerController PlayerController
	{
		get
		{
			if (this.playerController == null && this.Game != null)
			{
				IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
				if (playerControllerRepositoryControl != null)
				{
					this.playerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
				}
			}
			return this.playerController;
		}
	}

	/// <summary>
	/// The base binding runs first, then the entity repository and event service are bound. Only
	/// after that does the manager subscribe to raised events and publish itself as
	/// IDiplomaticWarRepositoryService.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return this.BaseBindServices(serviceContainer);
		yield return base.BindService<IGameEntityRepositoryService>(delegate(Cyrotor.WeakReference<IGameEntityRepositoryService> service)
		{
			this.gameEntityRepository = service;
		});
		yield return base.BindService<IEventService>(delegate(Cyrotor.WeakReference<IEventService> service)
		{
			this.eventService = service;
		});
		if (this.eventService.Target != null)
		{
			this.eventService.Target.EventRaised += this.IEventService_EventRaised;
		}
		serviceContainer.AddService<IDiplomaticWarRepositoryService>(this);
		yield break;
	}

	/// <summary>
	/// Removes the published service and unsubscribes from raised events. The entity repository
	/// handle is left for Releasing to drop.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IDiplomaticWarRepositoryService>();
		if (this.eventService != null && this.eventService.Target != null)
		{
			this.eventService.Target.EventRaised -= this.IEventService_EventRaised;
			this.eventService = null;
		}
	}

	/// <summary>
	/// Every war is disposed before the list is cleared. WarInstance's static interpreters are
	/// cleared too, since they are shared rather than owned by one instance.
	/// </summary>
	protected override void Releasing()
	{
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			this.warInstances[i].Dispose();
		}
		this.warInstances.Clear();
		WarInstance.ClearInterpreters();
		this.playerController = null;
		this.gameEntityRepository = null;
		this.eventService = null;
		base.Releasing();
	}

	/// <summary>
	/// Any raised event that implements IWarPointsProvider gets a chance to apply its war point
	/// gain; other events are ignored.
	/// </summary>
	private void IEventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		IWarPointsProvider warPointsProvider = e.RaisedEvent as IWarPointsProvider;
		if (warPointsProvider == null)
		{
			return;
		}
		warPointsProvider.TryApplyWarPointsGain();
	}

	/// <summary>
	/// Exposes the base class binding coroutine so the iterator in BindServices can yield it as its
	/// first step.
	/// </summary>
	[DebuggerHidden]
	private IEnumerator BaseBindServices(IServiceContainer serviceContainer)
	{
		return base.BindServices(serviceContainer);
	}
}
