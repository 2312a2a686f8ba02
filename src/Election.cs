/*
 * Runs one election round as a coroutine: an election action is chosen, each unfrozen council runs
 * its election, the senate election runs, population desires are computed, the department is
 * notified, and the round waits for acknowledgement. Progress lives in
 * CurrentElectionProcessingState, which Run polls. The state is moved by the steps themselves, by
 * OnTicketRaised when a posted order comes back AlreadyProcessed, or from outside through
 * ChangeState. Mode decides whether the player picks the action in a modal window or a queued or
 * default action is posted at once. The two ElectionProcess objects belong to this instance and
 * are disposed by it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;

public class Election : IDisposable, IElectionActionProvider
{
	private bool disposed;
	/// <summary>
	/// Read by every wait loop in Run.
	/// </summary>
	private Election.ElectionProcessingState currentElectionProcessingState;
	/// <summary>
	/// Owned here: SetElectionProcesses and Dispose dispose whichever instances are held.
	/// </summary>
	private ElectionProcess councilElectionProcess;
	private ElectionProcess senateElectionProcess;
	/// <summary>
	/// Used only to post the council results order, so SetPlayerController must run before
	/// StartCouncilsElectionProcess reaches that post.
	/// </summary>
	private PlayerController playerController;
	/// <summary>
	/// Held only while its close handler is subscribed; both window handlers unsubscribe and clear
	/// it.
	/// </summary>
	private ElectionModalWindow electionModalWindow;
	public Election.ElectionProcessingState CurrentElectionProcessingState
	{
		get
		{
			return this.currentElectionProcessingState;
		}
		set
		{
			this.currentElectionProcessingState = value;
		}
	}
	public Election.ElectionMode Mode
	{
		get;
		private set;
	}
	public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
	{
		get;
		private set;
	}
	public ElectionActionInfo ElectionActionInfo
	{
		get;
		set;
	}
	/// <summary>
	/// A queued choice that SelectNextElectionAction uses once and then clears.
	/// </summary>
	public ElectionActionInfo NextElectionActionInfo
	{
		get;
		set;
	}
	private Empire Empire
	{
		get;
		set;
	}
	private Senate Senate
	{
		get;
		set;
	}
	public Election(DepartmentOfDomesticAffairs departmentOfDomesticAffairs)
	{
		this.DepartmentOfDomesticAffairs = departmentOfDomesticAffairs;
		this.Senate = departmentOfDomesticAffairs.Senate;
		this.Empire = (Empire)departmentOfDomesticAffairs.Empire;
		// New elections start Interactive; ChangeMode or closing the window switches them to
		// Headless.
		this.Mode = Election.ElectionMode.Interactive;
	}
	public Election(DepartmentOfDomesticAffairs departmentOfDomesticAffairs, ElectionProcess councilElectionProcess, ElectionProcess senateElectionProcess) : this(departmentOfDomesticAffairs)
	{
		this.councilElectionProcess = councilElectionProcess;
		this.senateElectionProcess = senateElectionProcess;
	}
	public void ChangeState(Election.ElectionProcessingState newState)
	{
		this.CurrentElectionProcessingState = newState;
	}
	public void ChangeMode(Election.ElectionMode mode)
	{
		this.Mode = mode;
	}
	public void SetPlayerController(PlayerController playerController)
	{
		if (playerController == null)
		{
			throw new NullReferenceException("playerController");
		}
		this.playerController = playerController;
	}
	public void SetElectionProcesses(ElectionProcess councilElectionProcess, ElectionProcess senateElectionProcess)
	{
		// Each previous process is disposed before the new one is stored, so callers hand over
		// ownership of what they pass in.
		if (this.councilElectionProcess != null)
		{
			this.councilElectionProcess.Dispose();
		}
		this.councilElectionProcess = councilElectionProcess;
		if (this.senateElectionProcess != null)
		{
			this.senateElectionProcess.Dispose();
		}
		this.senateElectionProcess = senateElectionProcess;
	}
	public void OverwriteSenateElectionResult(ElectionResult result)
	{
		// Needs a senate process to be set.
		this.senateElectionProcess.OverwriteElectionResult(result);
	}
	public IEnumerator Run()
	{
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.Idle;
		yield return this.SelectElectionAction();
		// Each loop yields null until the expected state appears. No method here sets
		// SelectedElectionAction, so this wait ends only when other code sets it through
		// ChangeState or the property.
		while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.SelectedElectionAction)
		{
			yield return null;
		}
		yield return this.StartCouncilsElectionProcess();
		while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedCouncilElections)
		{
			yield return null;
		}
		yield return this.StartSenateElectionProcess();
		while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedSenateElections)
		{
			yield return null;
		}
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingPopulationDesires;
		DepartmentOfTheInterior interiorDepartment = this.Empire.GetAgency<DepartmentOfTheInterior>();
		interiorDepartment.ComputePopulationsDesires();
		// Like SelectedElectionAction, ProcessedPopulationDesires is not set here and must come
		// from outside.
		while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedPopulationDesires)
		{
			yield return null;
		}
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.Done;
		// Notifies with the senate process's result, then WaitUntilAcknowledged holds Run open
		// until the round is acknowledged.
		this.DepartmentOfDomesticAffairs.NotifyElectionComplete(this.senateElectionProcess.ElectionResult);
		yield return this.WaitUntilAcknowledged();
		yield break;
	}
	public IEnumerator StartSenateElectionProcess()
	{
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingSenateElections;
		DepartmentOfTheInterior interiorDepartment = this.Empire.GetAgency<DepartmentOfTheInterior>();
		// Without a senate process the state stays ProcessingSenateElections, and Run keeps
		// waiting for ProcessedSenateElections to be set elsewhere.
		if (this.senateElectionProcess != null)
		{
			// The empire and senate fill several of the process's parameter slots;
			// StartCouncilElectionProcess fills the same slots with the council and its owner.
			yield return this.senateElectionProcess.StartElectionProcess(this, this.Empire, this.Empire, interiorDepartment, this.Senate, this.Senate, this.Senate, this.Senate, this);
		}
		yield break;
	}
	/// <summary>
	/// Only council and senate result orders are handled; other orders, such as the election action
	/// order, change nothing. Processed leaves the state as is, AlreadyProcessed marks that step
	/// done, the listed failures throw NotSupportedException, and unknown codes throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	public void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Order is OrderApplyCouncilsElectionResult)
		{
			switch (e.Result)
			{
			case PostOrderResponse.Processed:
				break;
			case PostOrderResponse.AlreadyProcessed:
				this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedCouncilElections;
				break;
			case PostOrderResponse.NoEffect:
			case PostOrderResponse.NetworkIssue:
			case PostOrderResponse.BadOrder:
			case PostOrderResponse.AssertError:
				throw new NotSupportedException(e.Result.ToString());
			default:
				throw new ArgumentOutOfRangeException(e.Result.ToString());
			}
		}
		else if (e.Order is OrderApplySenateElectionResult)
		{
			switch (e.Result)
			{
			case PostOrderResponse.Processed:
				break;
			case PostOrderResponse.AlreadyProcessed:
				this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedSenateElections;
				break;
			case PostOrderResponse.NoEffect:
			case PostOrderResponse.NetworkIssue:
			case PostOrderResponse.BadOrder:
			case PostOrderResponse.AssertError:
				throw new NotSupportedException(e.Result.ToString());
			default:
				throw new ArgumentOutOfRangeException(e.Result.ToString());
			}
		}
	}
	public void Dispose()
	{
		this.Dispose(true);
	}
	public IEnumerator StartCouncilsElectionProcess()
	{
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingCouncilElections;
		List<OrderApplyCouncilsElectionResult.CouncilElectionResult> electionResults = new List<OrderApplyCouncilsElectionResult.CouncilElectionResult>();
		// Frozen councils lose their representatives and skip the vote. Each other council runs
		// synchronously, and the loop yields once after it, spreading councils over frames.
		foreach (Council council in this.DepartmentOfDomesticAffairs.Councils)
		{
			if (!council.IsFrozen())
			{
				ElectionResult result = this.StartCouncilElectionProcess(council);
				if (result != null)
				{
					// Results are keyed by owner GUID; a council whose process returned null is
					// left out.
					electionResults.Add(new OrderApplyCouncilsElectionResult.CouncilElectionResult(council.Owner.GUID, result));
				}
				yield return null;
			}
			else
			{
				council.representatives.Clear();
			}
		}
		// All results go out in one order. Example: three councils, one frozen and two with
		// results, give one order with two entries. With no results the step is marked done at
		// once, since no order is posted and no ticket comes back.
		if (electionResults.Count > 0)
		{
			Order order = new OrderApplyCouncilsElectionResult(this.Empire.Index, electionResults);
			Ticket ticket;
			this.playerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
		}
		else
		{
			this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedCouncilElections;
		}
		yield break;
	}
	private IEnumerator WaitUntilAcknowledged()
	{
		// Headless modes acknowledge on the first pass; Interactive yields each frame until
		// something sets Acknowledged. Mode is rechecked every pass, so a switch to Headless
		// mid-wait ends the wait.
		do
		{
			switch (this.Mode)
			{
			case Election.ElectionMode.Interactive:
				break;
			case Election.ElectionMode.Headless:
			case Election.ElectionMode.HeadlessAI:
				this.CurrentElectionProcessingState = Election.ElectionProcessingState.Acknowledged;
				break;
			default:
				throw new ArgumentOutOfRangeException(this.Mode.ToString());
			}
			if (this.CurrentElectionProcessingState != Election.ElectionProcessingState.Acknowledged)
			{
				yield return null;
			}
		}
		while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.Acknowledged);
		yield break;
	}
	private IEnumerator SelectElectionAction()
	{
		// The coroutine ends right away; in Interactive mode the choice arrives later through the
		// window handlers.
		this.CurrentElectionProcessingState = Election.ElectionProcessingState.SelectingElectionAction;
		switch (this.Mode)
		{
		case Election.ElectionMode.Interactive:
		{
			this.electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
			Gui.AssertNotNull(this.electionModalWindow);
			Gui.GuiService.ShowWindow(this.electionModalWindow, false);
			this.electionModalWindow.OnClose += new ElectionModalWindow.CloseEventHandler(this.ElectionScreen_OnClose);
			// SelectElectionAction_OnValidate is passed as the callback that receives the chosen
			// action.
			this.electionModalWindow.ShowElectionPanel(typeof(ElectionBeforePanel), 0, new ElectionModalWindow.ElectionGuiReadyHandler(this.SelectElectionAction_OnValidate), new object[0]);
			break;
		}
		case Election.ElectionMode.Headless:
			this.SelectNextElectionAction();
			break;
		case Election.ElectionMode.HeadlessAI:
			this.SelectNextElectionAction();
			break;
		default:
			throw new ArgumentOutOfRangeException(this.Mode.ToString());
		}
		yield break;
	}
	private void ElectionScreen_OnClose()
	{
		// Closing the window without validating falls back to Headless, so the queued or default
		// action is posted instead.
		this.ChangeMode(Election.ElectionMode.Headless);
		if (this.electionModalWindow != null)
		{
			this.electionModalWindow.OnClose -= new ElectionModalWindow.CloseEventHandler(this.ElectionScreen_OnClose);
			this.electionModalWindow = null;
		}
		this.SelectNextElectionAction();
	}
	private void SelectElectionAction_OnValidate(params object[] args)
	{
		if (this.electionModalWindow != null)
		{
			this.electionModalWindow.OnClose -= new ElectionModalWindow.CloseEventHandler(this.ElectionScreen_OnClose);
			this.electionModalWindow = null;
		}
		ElectionActionDefinition electionActionDefinition = null;
		// args[0] may carry the action and args[1] the politics. A missing or mistyped entry falls
		// back to the default action or the senate's main politics.
		if (args.Length >= 1 && args[0] is ElectionActionDefinition)
		{
			electionActionDefinition = (ElectionActionDefinition)args[0];
		}
		else
		{
			electionActionDefinition = this.GetDefaultAction();
		}
		PoliticsDefinition politicsDefinition = null;
		if (args.Length >= 2 && args[1] is PoliticsDefinition)
		{
			politicsDefinition = (PoliticsDefinition)args[1];
		}
		else
		{
			politicsDefinition = this.Senate.MainPolitics;
			Game.LogWarning("[Elect] {1}: Using default politics '{0}'", new object[]
			{
				politicsDefinition.Name,
				this.Empire.Name
			});
		}
		Game.Log("[Elect] {2}: Selected action '{0}' on '{1}'.", new object[]
		{
			electionActionDefinition,
			politicsDefinition,
			this.Empire.Name
		});
		// Recorded before posting, so the chosen action and politics can be read while the order
		// is pending.
		this.ElectionActionInfo = new ElectionActionInfo(electionActionDefinition, politicsDefinition);
		// A null politics is sent as StaticString.Empty.
		Order order = new OrderApplyElectionAction(this.Empire.Index, electionActionDefinition.Name, (politicsDefinition != null) ? politicsDefinition.Name : StaticString.Empty);
		Ticket ticket;
		this.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
	}
	private ElectionActionDefinition GetDefaultAction()
	{
		ElectionActionDefinition electionActionDefinition = null;
		IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
		// Takes the first definition in database order that is outside the read-only default
		// category and whose prerequisites pass against the senate; if none passes, the assertion
		// fires.
		foreach (ElectionActionDefinition current in database.GetValues())
		{
			if (current.Category != ElectionActionDefinition.ReadOnlyDefaultCategory && PrerequisiteHelper.CheckPrerequisites(this.Senate, current, ElectionActionDefinition.Tags.Prerequisite))
			{
				electionActionDefinition = current;
				break;
			}
		}
		Game.AssertNotNull(electionActionDefinition);
		Game.Log("[Elect] {1}: Using default action '{0}'", new object[]
		{
			electionActionDefinition.Name,
			this.Empire.Name
		});
		return electionActionDefinition;
	}
	private ElectionResult StartCouncilElectionProcess(Council council)
	{
		if (this.councilElectionProcess != null)
		{
			ICouncilOwner owner = council.Owner;
			// The owner must be a SimulationObjectWrapper to serve as the process context.
			SimulationObjectWrapper theContext = owner as SimulationObjectWrapper;
			Game.AssertNotNull(theContext);
			global::Cyrotor.Coroutine coroutine = global::Cyrotor.Coroutine.StartCoroutine(this.councilElectionProcess.StartElectionProcess(this, theContext, owner.Empire, owner, council, council, council, council, this), null);
			// Runs the process to completion within this call; if it ends suspended, null is
			// returned and the council gets no result.
			coroutine.RunUntilIsFinished();
			if (!coroutine.IsSuspended)
			{
				// The same process object serves every council, so its result is cloned to keep
				// each stored result apart from the next run.
				return (ElectionResult)this.councilElectionProcess.ElectionResult.Clone();
			}
		}
		return null;
	}
	private void Dispose(bool disposing)
	{
		// Guarded so that repeated calls dispose the processes only once.
		if (!this.disposed && disposing)
		{
			if (this.councilElectionProcess != null)
			{
				this.councilElectionProcess.Dispose();
				this.councilElectionProcess = null;
			}
			if (this.senateElectionProcess != null)
			{
				this.senateElectionProcess.Dispose();
				this.senateElectionProcess = null;
			}
			this.disposed = true;
		}
	}
	private void SelectNextElectionAction()
	{
		PoliticsDefinition politicsDefinition = null;
		ElectionActionDefinition electionActionDefinition;
		// A queued choice is used once and cleared; without one the default action is taken.
		// Missing politics fall back to the senate's main politics.
		if (this.NextElectionActionInfo != null)
		{
			electionActionDefinition = this.NextElectionActionInfo.SelectedAction;
			politicsDefinition = this.NextElectionActionInfo.SelectedPolitics;
			this.NextElectionActionInfo = null;
		}
		else
		{
			electionActionDefinition = this.GetDefaultAction();
		}
		if (politicsDefinition == null)
		{
			politicsDefinition = this.Senate.MainPolitics;
		}
		Order order = new OrderApplyElectionAction(this.Empire.Index, electionActionDefinition.Name, (politicsDefinition != null) ? politicsDefinition.Name : StaticString.Empty);
		Ticket ticket;
		this.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
	}
	public enum ElectionMode
	{
		Interactive,
		Headless,
		HeadlessAI
	}
	/// <summary>
	/// Declared in the order that Run passes through them.
	/// </summary>
	public enum ElectionProcessingState
	{
		Idle,
		SelectingElectionAction,
		SelectedElectionAction,
		ProcessingCouncilElections,
		ProcessedCouncilElections,
		ProcessingSenateElections,
		ProcessedSenateElections,
		ProcessingPopulationDesires,
		ProcessedPopulationDesires,
		Done,
		Acknowledged
	}
}
