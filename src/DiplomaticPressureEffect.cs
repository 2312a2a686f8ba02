/*
 * Base for a timed diplomatic pressure between an initiator and a target empire, moving one way
 * through Ready, Started, Ended. Start puts the definition's initiator descriptors on the
 * initiator's per-empire diplomatic object for the target, and the target descriptors on the
 * target's object for the initiator. End removes the same descriptors from the same objects.
 * Subclasses hook in through OnStart and OnEnd and finish only via RequestEnd, since End is
 * private. Each state change logs and, unless silent, raises OnStateChanged. State, definition
 * reference and context are saved; LoadGame then lets the context turn its saved indices back into
 * empires.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class DiplomaticPressureEffect : IDisposable, ISerializable
{
	/// <summary>
	/// Ready is the enum default, so an instance built by the protected constructor starts Ready
	/// until loading sets the saved state.
	/// </summary>
	public enum State
	{
		Ready,
		Started,
		Ended
	}

	public DiplomaticPressureEffectDefinition Definition { get; private set; }

	public DiplomaticPressureEffectContext Context { get; private set; }

	public State CurrentState { get; private set; }

	public virtual bool HasValidContext
	{
		// Both empires must be set; after loading they stay null unless LoadGame found a saved
		// index of 0 or more.
		get { return Context.InitiatorEmpire != null && Context.TargetEmpire != null; }
	}

	public event EventHandler<DiplomaticPressureEffectStateChangeEventArgs> OnStateChanged;

	/// <summary>
	/// Used when loading; Definition and Context come from SerializeElements.
	/// </summary>
	protected DiplomaticPressureEffect()
	{
		// Default
	}

	protected DiplomaticPressureEffect(DiplomaticPressureEffectDefinition definition, DiplomaticPressureEffectContext context)
	{
		Definition = definition;
		Context = context;

		CurrentState = State.Ready;
	}

	protected bool disposed = false;

	public void Dispose()
	{
		Dispose(true);
	}

	public virtual void Load()
	{
		// Default implementation.
	}

	public virtual void LoadGame(Game game)
	{
		Context.LoadGame(game);
	}

	public virtual void ClientEndTurn()
	{
		// Default implementation.
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Written on save and restored on load, so a loaded effect resumes in its saved state
		// without calling Start again.
		CurrentState = serializer.SerializeAttribute<State>("State", CurrentState);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is stored by database reference; the context is serialized as a full
		// element with the option to run on the main thread.
		DatabaseElementSerializer<DiplomaticPressureEffectDefinition> definitionSerializer = new DatabaseElementSerializer<DiplomaticPressureEffectDefinition>(Definition, Databases.GetDatabase<DiplomaticPressureEffectDefinition>(false));
		Definition = (DiplomaticPressureEffectDefinition)serializer.SerializeElement<DatabaseElementSerializer<DiplomaticPressureEffectDefinition>>("Definition", definitionSerializer);
		Context = serializer.SerializeElement<DiplomaticPressureEffectContext>("Context", Context, SerializationOption.Asynchronous_WithSpecificThread_MainThread);
	}

	/// <summary>
	/// Mirror of Start: asserts the effect is Started, removes the initiator and target descriptors
	/// from the same diplomatic objects Start used, calls OnEnd, then moves to Ended.
	/// </summary>
	private void End(bool silent = false)
	{
		Game.AssertNotNull(Definition);
		Game.AssertNotNull(Context);
		Game.Assert(CurrentState == State.Started);

		DepartmentOfForeignAffairs initiatorDepartmentOfForeignAffairs = Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(initiatorDepartmentOfForeignAffairs);

		// The initiator's object is looked up by the target's index, so the descriptors sit on the
		// initiator's view of that one empire; a null object skips the removal without failing.
		SimulationObjectWrapper initiatorSimulationObject = initiatorDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(Context.TargetEmpire.Index);
		if (initiatorSimulationObject != null)
		{
			for (int i = 0; i < Definition.DescriptorsOnInitiator.Length; i++)
			{
				initiatorSimulationObject.RemoveDescriptor(Definition.DescriptorsOnInitiator[i]);
				initiatorSimulationObject.Refresh(false);
			}
		}

		DepartmentOfForeignAffairs targetDepartmentOfForeignAffairs = Context.TargetEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(targetDepartmentOfForeignAffairs);

		// Looked up from the target's side by the initiator's index, the reverse of the lookup
		// above.
		SimulationObjectWrapper targetSimulationObject = targetDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(Context.InitiatorEmpire.Index);
		if (targetSimulationObject != null)
		{
			for (int i = 0; i < Definition.DescriptorsOnTarget.Length; i++)
			{
				targetSimulationObject.RemoveDescriptor(Definition.DescriptorsOnTarget[i]);
				targetSimulationObject.Refresh(false);
			}
		}

		// OnEnd runs after descriptors are removed and before the state change, so handlers of
		// OnStateChanged see any work done in OnEnd.
		OnEnd();
		ChangeState(State.Ended, silent);
	}

	/// <summary>
	/// Applies the effect once: asserts Ready, adds descriptors on both sides, refreshing after
	/// each, then calls OnStart and moves to Started. Calling it again fails the Ready assertion.
	/// </summary>
	public void Start(bool silent = false)
	{
		Game.AssertNotNull(Definition);
		Game.AssertNotNull(Context);
		Game.Assert(CurrentState == State.Ready);

		DepartmentOfForeignAffairs initiatorDepartmentOfForeignAffairs = Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(initiatorDepartmentOfForeignAffairs);

		SimulationObjectWrapper initiatorSimulationObject = initiatorDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(Context.TargetEmpire.Index);
		if (initiatorSimulationObject != null)
		{
			for (int i = 0; i < Definition.DescriptorsOnInitiator.Length; i++)
			{
				// Added on the initiator's diplomatic object for the target; if that object is
				// null the initiator side is skipped.
				initiatorSimulationObject.AddDescriptor(Definition.DescriptorsOnInitiator[i], false);
				initiatorSimulationObject.Refresh(false);
			}
		}

		DepartmentOfForeignAffairs targetDepartmentOfForeignAffairs = Context.TargetEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(targetDepartmentOfForeignAffairs);

		SimulationObjectWrapper targetSimulationObject = targetDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(Context.InitiatorEmpire.Index);
		if (targetSimulationObject != null)
		{
			for (int i = 0; i < Definition.DescriptorsOnTarget.Length; i++)
			{
				targetSimulationObject.AddDescriptor(Definition.DescriptorsOnTarget[i], false);
				targetSimulationObject.Refresh(false);
				// Only the target side logs each added descriptor.
				Game.Log("[Pressure] Added '{0}' on '{1}'.", new object[] { Definition.DescriptorsOnTarget[i].Name, targetSimulationObject.Name });
			}
		}

		OnStart();
		ChangeState(State.Started, silent);
	}

	protected virtual void OnStart()
	{
		// Default implementation.
	}

	protected virtual void OnEnd()
	{
		// Default implementation.
	}

	/// <summary>
	/// The one way for subclasses to end the effect; it always raises OnStateChanged because silent
	/// is false.
	/// </summary>
	protected void RequestEnd()
	{
		End(false);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		if (disposing)
		{
			// Logs before Definition is cleared, since the message reads Definition.Name.
			Game.Log("[Diplo] Disposing {0}/{1}...", new object[] { GetType(), Definition.Name });

			Definition = null;
			// The context is disposed here too, so it must not be shared with another live effect.
			Context.Dispose();
			Context = null;

			disposed = true;
		}
	}

	private void ChangeState(State state, bool silent = false)
	{
		CurrentState = state;

		Game.Log("[Diplo] {0}/{1} -> {2}.", new object[] { GetType(), Definition.Name, state });

		// Silent starts or ends still update CurrentState and log; they only skip the event.
		if (!silent && OnStateChanged != null)
		{
			OnStateChanged(this, new DiplomaticPressureEffectStateChangeEventArgs(this));
		}
	}
}
