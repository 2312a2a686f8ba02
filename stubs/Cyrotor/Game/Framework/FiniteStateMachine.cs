// Stand-in for the framework's finite state machine: states by type, a posted change applied on the next update.
namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;

	public class FiniteStateMachine
	{
		private readonly Dictionary<Type, FiniteState> states = new Dictionary<Type, FiniteState>();

		private readonly Queue<KeyValuePair<Type, object[]>> pendingChanges = new Queue<KeyValuePair<Type, object[]>>();

		public event EventHandler<FiniteStateChangeEventArgs> StateChange;

		public FiniteState CurrentState { get; private set; }

		public Type InitialStateType { get; private set; }

		public void Clear()
		{
			if (this.CurrentState != null)
			{
				this.CurrentState.End(true);
				this.CurrentState = null;
			}

			this.pendingChanges.Clear();
			this.states.Clear();
			this.InitialStateType = null;
		}

		public FiniteState GetState(Type stateType)
		{
			FiniteState state;
			return (stateType != null && this.states.TryGetValue(stateType, out state)) ? state : null;
		}

		public void PostStateChange(Type stateType, params object[] parameters)
		{
			if (stateType == null || !this.states.ContainsKey(stateType))
			{
				throw new ArgumentException(string.Format("The state '{0}' is not registered.", stateType));
			}

			this.pendingChanges.Enqueue(new KeyValuePair<Type, object[]>(stateType, parameters ?? new object[0]));
		}

		public void RegisterInitialState(FiniteState state)
		{
			this.RegisterState(state);
			this.InitialStateType = state.GetType();
		}

		public void RegisterState(FiniteState state)
		{
			state.FiniteStateMachine = this;
			this.states[state.GetType()] = state;
		}

		/// <summary>
		/// Applies the posted state changes (end the current state, begin the next one), then runs the current state.
		/// </summary>
		public void Update()
		{
			// A change posted while these are applied waits for the next update.
			for (int count = this.pendingChanges.Count; count > 0; count--)
			{
				KeyValuePair<Type, object[]> change = this.pendingChanges.Dequeue();
				if (this.CurrentState != null)
				{
					FiniteState leaving = this.CurrentState;
					leaving.End(false);
					this.OnStateChange(FiniteStateChangeAction.LeaveState, leaving);
				}

				this.CurrentState = this.states[change.Key];
				this.CurrentState.Begin(change.Value);
				this.OnStateChange(FiniteStateChangeAction.EnterState, this.CurrentState);
			}

			if (this.CurrentState != null)
			{
				this.CurrentState.Run();
			}
		}

		private void OnStateChange(FiniteStateChangeAction action, FiniteState state)
		{
			if (this.StateChange != null)
			{
				this.StateChange(this, new FiniteStateChangeEventArgs(action, state));
			}
		}
	}
}
