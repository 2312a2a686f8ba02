using System.Collections.Generic;

/// <summary>
/// Purpose
///	- Initiate new battle phases (or set the final phase)
///	
/// Rules
/// - Server Side only
///	- This state must be started only from battle phases or from the encounter setup
///	- There is always one waiting state either for the next battle phase
///	or to get players to really validate once the battle phases are finished
///	- Ai auto validation after waiting states is done in the waiting state class
/// </summary>
public class ServerEncounterState_StartBattlePhase : ServerEncounterState
{
	public ServerEncounterState_StartBattlePhase(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}


	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		if (this.ServerEncounter.EncounterController == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// Check if there is a next approach, if no there is nothing else to do for now
		if (!this.ServerEncounter.EncounterController.StartEncounterNextPhase())
		{
			List<OrderSetEncounterContendersState.EncounterContenderData> arguments = this.BuildContendersDataForState(encounter, EncounterContenderState.ReadyForReport);
			// An empty list means every contender is already in the target state, so the wait
			// state is skipped entirely.
			if (arguments.Count > 0)
			{
				// There are some encounter contenders that need to validate the report
				OrderSetEncounterContendersState order = new OrderSetEncounterContendersState(this.ServerEncounter.EncounterGUID, arguments, EncounterContenderState.ReadyForReport);
				this.ServerEncounter.PostOrder(order);
				// The -1 duration means no timeout: only computer players are validated
				// automatically and graphical players must answer.
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
				{
					EncounterContenderState.ReadyForReport,
					-1f,
					new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_Report))
				});
				return;
			}
			this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_Report));
		}
		else
		{
			// Get contenders that need to validate
			List<OrderSetEncounterContendersState.EncounterContenderData> arguments2 = this.BuildContendersDataForState(encounter, EncounterContenderState.BattlePhaseInProgress);
			if (arguments2.Count > 0)
			{
				// There are some encounter contenders that need to validate the battle phase
				OrderSetEncounterContendersState order2 = new OrderSetEncounterContendersState(this.ServerEncounter.EncounterGUID, arguments2, EncounterContenderState.BattlePhaseInProgress);
				this.ServerEncounter.PostOrder(order2);
				this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
				{
					EncounterContenderState.BattlePhaseInProgress,
					-1f,
					new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_RunBattlePhase))
				});
				return;
			}
			this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_RunBattlePhase));
		}
	}


	public override void Run()
	{
		base.Run();
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}


	/// <summary>
	/// Lists every contender not yet in the given state, with its empire and group index, for the
	/// order that moves them there.
	/// </summary>
	private List<OrderSetEncounterContendersState.EncounterContenderData> BuildContendersDataForState(Encounter encounter, EncounterContenderState contenderState)
	{
		List<OrderSetEncounterContendersState.EncounterContenderData> result = new List<OrderSetEncounterContendersState.EncounterContenderData>();
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGroup group = encounter.Groups[i];
			for (int j = 0; j < group.Contenders.Count; j++)
			{
				EncounterContender contender = group.Contenders[j];
				if (contender.State != contenderState)
				{
					result.Add(new OrderSetEncounterContendersState.EncounterContenderData(contender.Empire.Index, group.Index));
				}
			}
		}
		return result;
	}
}
