/*
 * Handles one empire's quest choices and quest bookkeeping. Two order kinds each pass through a
 * bool preprocessor and then a coroutine processor that repeats the same checks.
 * PrepareQuestChoice records a chosen objective set index. ValidateQuestChoice then reads that
 * stored index, marks the step ChoiceValidated and raises EventQuestChoiceMade. The agency also
 * cancels tutorial quests above the empire's tutorial level, at game load and at each turn begin.
 * It cancels in-progress quests once all their participants are eliminated, and it keeps a
 * "Quests" simulation object attached to the empire. On the first quest event while visible quests
 * exist, it raises a one-time gameplay-unlocked narration.
 */
#region Class DepartmentOfInternalAffairs

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The string in each attribute matches the prefix of one Preprocessor/Processor method pair below,
/// and the order type matches that pair's parameter.
/// </summary>
[OrderProcessor(typeof(OrderPrepareQuestChoice), "PrepareQuestChoice")]
[OrderProcessor(typeof(OrderValidateQuestChoice), "ValidateQuestChoice")]
[SerializationVersion(1)]
public class DepartmentOfInternalAffairs : Agency
{
	#region Fields

	/// <summary>
	/// Serves both as the tag OnLoad looks for on the wrapper and as the key of the simulation
	/// descriptor it adds when that tag is absent.
	/// </summary>
	public static readonly StaticString ReadOnlyClassQuests = "ClassQuests";
	/// <summary>
	/// Service references resolved in OnInitialize, asserted alive there, and set to null again in
	/// OnRelease.
	/// </summary>
	WeakReference<IPlayerControllerRepositoryService>    playerControllerRepository;
	WeakReference<IEndTurnService>                       endTurnService              = null;
	WeakReference<IEventService>                         eventService                = null;
	/// <summary>
	/// Persisted as an attribute, so a loaded game that already showed the unlock narration does
	/// not show it again.
	/// </summary>
	bool                                                 questGameplayUnlocked;
	/// <summary>
	/// Either read from a version-1 save or created in OnLoad, then added as a child of the empire;
	/// OnRelease disposes it.
	/// </summary>
	SimulationObjectWrapper                              questUnlocksSimulationObjectWrapper;
	
	#endregion

	public DepartmentOfInternalAffairs(Empire empire)
		: base(empire)
	{ }

	#region Properties

	public QuestJournal QuestJournal
	{
		get;
		private set;
	}

	public SimulationObjectWrapper QuestUnlocksSimulationObjectWrapper
	{
		get
		{
			return this.questUnlocksSimulationObjectWrapper;
		}
	}

	#endregion

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The serializer's return value is assigned back, so the field takes whatever value the
		// serializer yields.
		this.questGameplayUnlocked = serializer.SerializeAttribute<bool>("questGameplayUnlocked", this.questGameplayUnlocked);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.QuestJournal = serializer.SerializeElement<QuestJournal>("QuestJournal", this.QuestJournal);
		uint version = versionProvider.GetVersionNumber();
		// Saves below version 1 skip this element and leave the wrapper null, and OnLoad then
		// builds a fresh one.
		if (version >= 1U)
			this.questUnlocksSimulationObjectWrapper = serializer.SerializeElement<SimulationObjectWrapper>("QuestUnlocksSimulationObjectWrapper", this.questUnlocksSimulationObjectWrapper);
	}

	/// <summary>
	/// Checks run in this order: valid GUID, quest present in the quest repository, step found by
	/// name, step definition has a Choice, availability flags already received, index in range, and
	/// choice available. Any failure logs a warning and returns false. Only after every check
	/// passes does it write the index into the executable step's per-empire slot.
	/// </summary>
	bool PrepareQuestChoicePreprocessor(OrderPrepareQuestChoice order)
	{
		if (order.QuestGUID.IsValid == false)
		{
			Diagnostics.LogWarning("The quest entity guid should be valid.");
			return false;
		}

		IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
		Game.AssertNotNull(questRepositoryService);

		Quest quest;
		if (!questRepositoryService.TryGetValue(order.QuestGUID, out quest))
		{
			Diagnostics.LogWarning("The quest entity is not in the quest repository.");
			return false;
		}

		var stepNames = quest.GetStepByName(order.StepName);
		if (stepNames == null)
		{
			Diagnostics.LogWarning("The quest step name is incorrect : {0}", order.StepName);
			return false;
		}

		var stepDef = quest.QuestDefinition.GetStepDefinitionByName(stepNames.Name);
		if (stepDef.Choice == null)
		{
			Diagnostics.LogWarning("The quest step given is not a choice step : {0}", order.StepName);
			return false;
		}

		if (stepNames.ChoicesFailureFlags == null)
		{
			Diagnostics.LogWarning("The quest step {0} has not yet received the choices availability info from the server : {0}", order.StepName);
			return false;
		}

		// Accepts only indexes from 0 to ChoiceItems.Length minus one; with 3 choice items, index
		// 3 or -1 is rejected and index 2 passes on to the availability check.
		if (order.ObjectiveSetIndex < 0 || order.ObjectiveSetIndex >= stepDef.Choice.ChoiceItems.Length)
		{
			Diagnostics.LogWarning("The choice index given is not valid : {0}", order.ObjectiveSetIndex);
			return false;
		}

		if (!stepNames.IsChoiceAvailable(order.ObjectiveSetIndex))
		{
			Diagnostics.LogWarning("The choice index given is not available : {0}", order.ObjectiveSetIndex);
			return false;
		}

		// Grab the quest executable object.
		QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(quest.QuestInstanceID);
		if (questExecutable == null)
		{
			Diagnostics.LogWarning("The guid is not a QuestExecutable entity guid!");
			return false;
		}

		// Find the corresponding step.
		QuestStepExecutable questStepExecutable = null;
		// Linear search by name over the executable's steps; the first match wins, and a miss
		// leaves the variable null.
		for (int i = 0; i < questExecutable.Steps.Length; i++)
		{
			QuestStepExecutable step = questExecutable.Steps[i];
			if (step.Name == order.StepName)
			{
				questStepExecutable = step;
				break;
			}
		}
		if (questStepExecutable == null)
		{
			Diagnostics.LogWarning("Could not find step named {0} in quest step executable!", order.StepName);
			return false;
		}

		if (questStepExecutable.ChoiceData == null)
		{
			Diagnostics.LogWarning("The step {0} has no choice data!", order.StepName);
			return false;
		}

		// The slot is chosen by the quest's EmpireIndex, so each empire's pick is stored
		// separately in the shared executable data.
		questStepExecutable.ChoiceData.ChosenObjectiveSetIndexes[quest.EmpireIndex] = order.ObjectiveSetIndex;

		return true;
	}

	/// <summary>
	/// Repeats the preprocessor's checks but logs errors. It then writes the index on the QuestStep
	/// found through the game entity repository rather than the executable step.
	/// ValidateQuestChoice later reads this ChosenObjectiveSetIndex.
	/// </summary>
	IEnumerator PrepareQuestChoiceProcessor(OrderPrepareQuestChoice order)
	{
		if (order.QuestGUID.IsValid == false)
		{
			Diagnostics.LogError("The quest entity guid should be valid.");
			yield break;
		}

		IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
		Game.AssertNotNull(questRepositoryService);

		Quest quest;
		if (!questRepositoryService.TryGetValue(order.QuestGUID, out quest))
		{
			Diagnostics.LogError("The quest entity is not in the quest repository.");
			yield break;
		}

		var stepNames = quest.GetStepByName(order.StepName);
		if (stepNames == null)
		{
			Diagnostics.LogError("The quest step name is incorrect : {0}", order.StepName);
			yield break;
		}

		var stepDef = quest.QuestDefinition.GetStepDefinitionByName(stepNames.Name);
		if (stepDef.Choice == null)
		{
			Diagnostics.LogError("The quest step given is not a choice step : {0}", order.StepName);
			yield break;
		}

		if (stepNames.ChoicesFailureFlags == null)
		{
			Diagnostics.LogError("The quest step {0} has not yet received the choices availability info from the server : {0}", order.StepName);
			yield break;
		}

		if (order.ObjectiveSetIndex < 0 || order.ObjectiveSetIndex >= stepDef.Choice.ChoiceItems.Length)
		{
			Diagnostics.LogError("The choice index given is not valid : {0}", order.ObjectiveSetIndex);
			yield break;
		}

		if (!stepNames.IsChoiceAvailable(order.ObjectiveSetIndex))
		{
			Diagnostics.LogError("The choice index given is not available : {0}", order.ObjectiveSetIndex);
			yield break;
		}

		if (order.QuestGUID.IsValid)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);

			IGameEntity entity;
			// If the entity is missing or is not a Quest, the processor ends without changing
			// anything and without logging.
			if (gameEntityRepositoryService.TryGetValue(order.QuestGUID, out entity))
			{
				Quest questEntity = entity as Quest;

				if (questEntity != null)
				{
					QuestStep stepName = questEntity.GetStepByName(order.StepName);
					Game.AssertNotNull(stepName);
					stepName.ChosenObjectiveSetIndex = order.ObjectiveSetIndex;
				}
			}
		}
		else
			Diagnostics.LogError("The quest entity guid should be valid.");
	}

	/// <summary>
	/// Unlike PrepareQuestChoice, nothing in this order carries the index. Range and availability
	/// are checked against the ChosenObjectiveSetIndex already stored on the step, so
	/// PrepareQuestChoice has to have been processed first.
	/// </summary>
	bool ValidateQuestChoicePreprocessor(OrderValidateQuestChoice order)
	{
		if (order.QuestGUID.IsValid == false)
		{
			Diagnostics.LogWarning("The quest entity guid should be valid.");
			return false;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);

		IGameEntity entity;
		if (!gameEntityRepositoryService.TryGetValue(order.QuestGUID, out entity))
		{
			Diagnostics.LogWarning("The quest entity is not in the game entity repository.");
			return false;
		}

		Quest quest = entity as Quest;
		if (quest == null)
		{
			Diagnostics.LogWarning("The guid is not a quest entity guid!");
			return false;
		}

		var stepNameQ = quest.GetStepByName(order.StepName);
		if (stepNameQ == null)
		{
			Diagnostics.LogWarning("The quest step name is incorrect : {0}", order.StepName);
			return false;
		}

		var stepDefQ = quest.QuestDefinition.GetStepDefinitionByName(stepNameQ.Name);
		if (stepDefQ.Choice == null)
		{
			Diagnostics.LogWarning("The quest step given is not a choice step : {0}", order.StepName);
			return false;
		}

		if (stepNameQ.ChoicesFailureFlags == null)
		{
			Diagnostics.LogWarning("The quest step {0} has not yet received the choices availability info from the server : {0}", order.StepName);
			return false;
		}

		if (stepNameQ.ChosenObjectiveSetIndex < 0 || stepNameQ.ChosenObjectiveSetIndex >= stepDefQ.Choice.ChoiceItems.Length)
		{
			Diagnostics.LogWarning("The choice index given is not valid : {0}", stepNameQ.ChosenObjectiveSetIndex);
			return false;
		}

		// Availability is read directly from ChoicesAvailability at the stored index; the range
		// check above keeps that index inside ChoiceItems.Length.
		if (!stepNameQ.ChoicesAvailability[stepNameQ.ChosenObjectiveSetIndex])
		{
			Diagnostics.LogWarning("The choice index given is not available : {0}", stepNameQ.ChosenObjectiveSetIndex);
			return false;
		}

		return true;
	}

	/// <summary>
	/// After the same checks as its preprocessor, moves the step to ChoiceValidated and notifies
	/// EventQuestChoiceMade with the empire, the quest, the step name and the stored index.
	/// </summary>
	IEnumerator ValidateQuestChoiceProcessor(OrderValidateQuestChoice order)
	{
		if (order.QuestGUID.IsValid == false)
		{
			Diagnostics.LogError("The quest entity guid should be valid.");
			yield break;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);

		IGameEntity entity;
		if (!gameEntityRepositoryService.TryGetValue(order.QuestGUID, out entity))
		{
			Diagnostics.LogError("The quest entity is not in the game entity repository.");
			yield break;
		}

		Quest quest = entity as Quest;
		if (quest == null)
		{
			Diagnostics.LogError("The guid is not a quest entity guid!");
			yield break;
		}

		var stepName = quest.GetStepByName(order.StepName);
		if (stepName == null)
		{
			Diagnostics.LogError("The quest step name is incorrect : {0}", order.StepName);
			yield break;
		}

		var stepDef = quest.QuestDefinition.GetStepDefinitionByName(stepName.Name);
		if (stepDef.Choice == null)
		{
			Diagnostics.LogError("The quest step given is not a choice step : {0}", order.StepName);
			yield break;
		}

		if (stepName.ChoicesFailureFlags == null)
		{
			Diagnostics.LogError("The quest step {0} has not yet received the choices availability info from the server : {0}", order.StepName);
			yield break;
		}

		if (stepName.ChosenObjectiveSetIndex < 0 || stepName.ChosenObjectiveSetIndex >= stepDef.Choice.ChoiceItems.Length)
		{
			Diagnostics.LogError("The choice index given is not valid : {0}", stepName.ChosenObjectiveSetIndex);
			yield break;
		}

		if (!stepName.ChoicesAvailability[stepName.ChosenObjectiveSetIndex])
		{
			Diagnostics.LogError("The choice index given is not available : {0}", stepName.ChosenObjectiveSetIndex);
			yield break;
		}

		if (order.QuestGUID.IsValid)
		{
			IGameEntityRepositoryService igameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(igameEntityRepositoryService);

			IGameEntity iEntity;
			if (igameEntityRepositoryService.TryGetValue(order.QuestGUID, out iEntity))
			{
				Quest questEntity = iEntity as Quest;

				if (questEntity != null)
				{
					QuestStep stepNm = questEntity.GetStepByName(order.StepName);

					// Move the step to the ChoiceValidated state
					stepNm.StepState = QuestStepState.ChoiceValidated;

					Game.AssertNotNull(stepNm);

					// The event service is fetched again here instead of using the weak reference
					// field; when the service is absent, the state change still stands and only
					// the notification is skipped.
					IEventService eventService = Services.GetService<IEventService>();
					if (eventService != null)
						eventService.Notify(new EventQuestChoiceMade(this.Empire, questEntity, stepNm.Name, stepNm.ChosenObjectiveSetIndex));
				}
			}
		}
		else
			Diagnostics.LogError("The quest entity guid should be valid.");
	}

	/// <summary>
	/// Reads the empire's TutorialLevel as an int and compares it with each in-progress tutorial's
	/// MinimumTutorialLevel. With level 1, a tutorial whose minimum is 2 is cancelled and one whose
	/// minimum is 1 is kept. Quests whose definition is not a TutorialDefinition are left alone.
	/// </summary>
	public void CancelInvalidTutorials()
	{
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		Game.AssertNotNull(questManagementService);

		var tutorialLevel = (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
		ReadOnlyCollection<Quest> inProgressQuests = this.QuestJournal[QuestState.InProgress];

		// The journal may have no collection for InProgress, in which case there is nothing to
		// check.
		if (inProgressQuests == null)
			return;

		// Walking from the end keeps the remaining indexes valid if cancelling removes entries
		// from the journal's list.
		for (int i = inProgressQuests.Count - 1; i >= 0; i--)
		{
			Quest quest = inProgressQuests[i];

			// Check only tutorial quests.
			TutorialDefinition tutorialDefinition = quest.QuestDefinition as TutorialDefinition;
			if (tutorialDefinition == null)
				continue;

			// Cancel quest if the player's tutorial level is insufficient.
			if (tutorialLevel < (int)tutorialDefinition.MinimumTutorialLevel)
				questManagementService.TryCancelQuest(this.empire, tutorialDefinition.Name);
		}
	}

	/// <summary>
	/// Acts only when the eliminated empire is this one and the elimination is authorized. A quest
	/// is cancelled when none of its participants is still active. For example, participants
	/// [eliminated, active] break out at the second entry and the quest is kept. A quest with zero
	/// participants leaves the flag true and is cancelled.
	/// </summary>
	public void OnEmpireEliminated(Empire empire, bool authorized)
	{
		if (empire.Index == this.Empire.Index && authorized)
		{
			IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
			IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
			Game.AssertNotNull(questManagementService);
			Game.AssertNotNull(questRepositoryService);

			ReadOnlyCollection<Quest> inProgressQuests = this.QuestJournal[QuestState.InProgress];

			if (inProgressQuests == null)
				return;

			for (int i = 0; i < inProgressQuests.Count; i++)
			{
				// In-progress quests without an executable in the repository are skipped and never
				// cancelled here.
				QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(inProgressQuests[i].QuestInstanceID);
				if (questExecutable == null)
					continue;

				// Cancel the quest if all participants have been eliminated.
				bool allEmpiresHaveFulfilled = true;
				for (int j = 0; j < questExecutable.Participants.Length; j++)
				{
					if (questExecutable.Participants[j].HasBeenEliminated)
						continue;

					allEmpiresHaveFulfilled = false;
					break;
				}
				if (allEmpiresHaveFulfilled)
					questManagementService.TryCancelQuest(this.empire, inProgressQuests[i].QuestDefinition.Name);
			}
		}
	}

	/// <summary>
	/// Creates an empty journal and resolves the three services, asserting each is alive. The event
	/// service is assigned before its EventRaised subscription, because the subscription goes
	/// through that reference.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.QuestJournal = new QuestJournal();
		this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
		this.eventService = Services.GetServiceWeakRef<IEventService>();
		Game.Assert(this.eventService != null && this.eventService.IsAlive);
		this.eventService.Target.EventRaised += this.EventService_EventRaised;

		// We must remove disabled/hidden quest once all the data is available.
		this.Empire.RegisterPass("GameClientState_Turn_Begin", "CancelInvalidTutorials", this.GameClientState_Turn_Begin_CancelInvalidTutorials);
	}

	/// <summary>
	/// Makes sure the wrapper exists and carries the ClassQuests descriptor, then attaches it to
	/// the empire and refreshes. The tag check keeps a wrapper loaded from a save from receiving
	/// the descriptor a second time.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		if (this.questUnlocksSimulationObjectWrapper == null)
			this.questUnlocksSimulationObjectWrapper = new SimulationObjectWrapper("Quests");

		if (!this.questUnlocksSimulationObjectWrapper.SimulationObject.Tags.Contains(ReadOnlyClassQuests))
		{
			IDatabase<SimulationDescriptor> competencesSimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
			Game.AssertNotNull(competencesSimulationDescriptorDatabase);
			SimulationDescriptor competencesSimulationDescriptor;
			// A missing descriptor only logs an error; the wrapper is still added to the empire
			// without it.
			if (competencesSimulationDescriptorDatabase.TryGetValue(ReadOnlyClassQuests, out competencesSimulationDescriptor))
				this.questUnlocksSimulationObjectWrapper.AddDescriptor(competencesSimulationDescriptor, false);
			else
				Game.LogError("Cannot retrieve the '{0}' descriptor from database.", ReadOnlyClassQuests);
		}

		this.Empire.AddChild(this.questUnlocksSimulationObjectWrapper);
		this.Empire.Refresh(false);
	}

	/// <summary>
	/// Runs tutorial cancellation, then rebuilds the journal from the quests the repository
	/// enumerates for this empire's index.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);

		this.CancelInvalidTutorials();

		IQuestRepositoryService questrepositoryService = Services.GetService<IQuestRepositoryService>();
		Game.AssertNotNull(questrepositoryService);
		if (questrepositoryService != null)
			this.QuestJournal.Refresh(questrepositoryService.AsEnumerable(this.Empire.Index));
	}

	/// <summary>
	/// Unsubscribes only while the event service is still alive, disposes the wrapper, and clears
	/// every reference so a later call finds nulls.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();
		if (this.eventService != null && this.eventService.IsAlive)
			this.eventService.Target.EventRaised -= this.EventService_EventRaised;

		if (this.questUnlocksSimulationObjectWrapper != null)
		{
			this.questUnlocksSimulationObjectWrapper.Dispose();
			this.questUnlocksSimulationObjectWrapper = null;
		}

		this.endTurnService = null;
		this.eventService = null;
		this.playerControllerRepository = null;
		this.QuestJournal = null;
	}

	/// <summary>
	/// Adapts CancelInvalidTutorials to the pass signature registered in OnInitialize; it ignores
	/// context and name and finishes without yielding a value.
	/// </summary>
	IEnumerator GameClientState_Turn_Begin_CancelInvalidTutorials(string context, string name)
	{
		this.CancelInvalidTutorials();
		yield break;
	}

	/// <summary>
	/// Sets the flag before notifying, so if the narration event comes back through this same
	/// handler, it finds the flag already true and raises nothing more. Events that are not
	/// EventOnQuest, or that arrive while the journal has no visible quests, leave the flag false
	/// for a later try.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		if (this.questGameplayUnlocked == false)
		{
			EventOnQuest eventOnQuest = e.RaisedEvent as EventOnQuest;
			if (eventOnQuest != null && this.QuestJournal.HasVisibleQuests() && this.eventService.IsAlive)
			{
				this.questGameplayUnlocked = true;
				this.eventService.Target.Notify(new EventGameplayUnlockedNarration(this.Empire));
			}
		}
	}
}


#endregion
