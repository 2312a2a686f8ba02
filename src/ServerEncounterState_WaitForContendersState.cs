using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;

/// <summary>
/// This state wait for all encounter contenders to be in a specific state, and request a next state after that (validation from players pre battle/between battle phases)
/// Before this callback we used to have a routing network going back to the batle phase state from the report state, but it has been deleted (from 71.8)
/// because it would send back to the setup state between battle phases if the client was not ready and crash
/// There is a limit time for some of those (for setup mainly) - see server preferences for AI
/// </summary>
public class ServerEncounterState_WaitForContendersState : ServerEncounterState
{
	public ServerEncounterState_WaitForContendersState(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}


	public override void Begin(params object[] parameters)
	{
		// Parameters must be the target contender state, a float timeout in seconds (zero or less
		// for none) and the next state request, in that order.
		if (parameters.Length < 3)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// The timeout must be boxed as a float; passing an int or double fails this check and
		// raises an error.
		if (!(parameters[0] is EncounterContenderState) || !(parameters[1] is float) || !(parameters[2] is ServerEncounterState_WaitForContendersState.NextStateRequest))
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		this.requestedContendersState = (EncounterContenderState)parameters[0];
		this.waitingDuration = (float)parameters[1];
		this.nextStateRequest = (ServerEncounterState_WaitForContendersState.NextStateRequest)parameters[2];

		base.Begin(parameters);
		this.encounter = this.ServerEncounter.GetEncounter();
		if (this.encounter == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		this.autoReponseSentByContenderBitfield = 0L;
	}


	public override void Run()
	{
		base.Run();

		// Check if all contenders got into the requested contenders state, if so we can move on
		bool hasRequestedArgumentForAllContenders = true;
		IEnumerable<EncounterContender> contenders = this.encounter.GetContenders();
		foreach (EncounterContender contender in contenders)
		{
			if (contender.State != this.requestedContendersState)
			{
				hasRequestedArgumentForAllContenders = false;
				break;
			}
		}

		if (hasRequestedArgumentForAllContenders)
		{
			this.ServerEncounter.PostStateChange(this.nextStateRequest.StateType, this.nextStateRequest.Parameters);
			return;
		}

		// Wait for the end of the duration before processing
		bool forceCompletion = false;
		// Once the timeout runs out, graphical players are validated automatically too, so a
		// player who does not answer cannot block the encounter.
		if (this.waitingDuration > 0f)
		{
			this.waitingDuration -= UnityEngine.Time.deltaTime;
			if (this.waitingDuration <= 0f)
			{
				forceCompletion = true;
			}
		}

		// Wait for time out if contenders not fully loaded before running the battle
		IPlayerRepositoryService playerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>();
		if (playerRepositoryService == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// For each encounter contenders, process the missing validation during this state
		List<OrderSetEncounterContendersState.EncounterContenderData> arguments = new List<OrderSetEncounterContendersState.EncounterContenderData>();
		foreach (EncounterContender contender in this.encounter.GetContenders())
		{
			if (contender.State == this.requestedContendersState)
			{
				// Assume current state is next state, continue
				continue;
			}

			// Only validate off turn AIs
			if (!forceCompletion)
			{
				Player player = playerRepositoryService.GetPlayerByEmpireIndex(contender.Empire.Index);
				if (player != null && player.Type == PlayerType.Graphical)
				{
					continue;
				}
			}

			// Actually setup the state for contenders
			if ((this.autoReponseSentByContenderBitfield & 1L << contender.Empire.Index) == 0L)
			{
				// Only send the command once, we encountered some case of loops where the same command is spam during several loop iterations when the network was delayed
				arguments.Add(new OrderSetEncounterContendersState.EncounterContenderData(contender.Empire.Index, contender.Group.Index));
				this.autoReponseSentByContenderBitfield |= 1L << contender.Empire.Index;
			}
		}

		if (arguments.Count > 0)
		{
			OrderSetEncounterContendersState order = new OrderSetEncounterContendersState(this.encounter.GUID, arguments, this.requestedContendersState);
			this.ServerEncounter.PostOrder(order);
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

		this.encounter = null;
		this.nextStateRequest = null;
	}

	public override string ToString()
	{
		return String.Format("{0}: {1}", base.ToString(), this.requestedContendersState);
	}


	private EncounterContenderState requestedContendersState;

	private float waitingDuration;

	private ServerEncounterState_WaitForContendersState.NextStateRequest nextStateRequest;

	private Encounter encounter;

	private long autoReponseSentByContenderBitfield;

	public class NextStateRequest
	{
		public NextStateRequest(Type stateType, params object[] parameters)
		{
			this.StateType = stateType;
			this.Parameters = parameters;
		}

		public Type StateType { get; private set; }

		public object[] Parameters { get; private set; }
	}
}
