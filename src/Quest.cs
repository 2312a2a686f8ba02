/*
 * Tracks one quest given to an empire: its definition, the ordered steps it has reached, its state
 * and turn bookkeeping, and its text variables. Steps are appended in order and the last one
 * counts as current, which drives every choice query. Static helpers score the honor a quest
 * grants through the interpreter and find an empire's metaplot outcome, while GetWinnerTeam finds
 * the quest empire's minigame team through the game services. Saving goes through ISerializable
 * with the definition kept by name, and Load drops the cached read-only step view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A quest given to an empire: its definition, its steps and where it stands.
/// </summary>
public class Quest : IGameEntity, ISerializable
{
	/// <summary>
	/// Steps in the order they were reached; the last one is the current step.
	/// </summary>
	private readonly List<QuestStep> steps = new List<QuestStep>();

	/// <summary>
	/// Built on first use by ReadOnlySteps and reset by Load.
	/// </summary>
	private ReadOnlyCollection<QuestStep> readOnlySteps;

	/// <summary>
	/// Name of the score provider variable that holds the honor value.
	/// </summary>
	private static readonly StaticString Honor = "Honor";

	/// <summary>
	/// One interpreter context shared by every quest; ComputeHonorGain locks it and clears it after
	/// each use.
	/// </summary>
	private static readonly InterpreterContext HonorInterpreterContext = new InterpreterContext();

	public Quest(GameEntityGUID guid, QuestDefinition questDefinition, StaticString guiElementName, ulong questInstanceID, GameEntityGUID contextGUID)
	{
		this.GUID = guid;
		this.QuestDefinition = questDefinition;
		this.GuiElementName = guiElementName;
		this.QuestInstanceID = questInstanceID;
		this.ContextGUID = contextGUID;
		this.StringVariables = new Dictionary<string, string>();
		// A new quest always starts in progress.
		this.State = QuestState.InProgress;
		// A hidden definition, or no definition at all, gives an invisible quest.
		this.Visible = questDefinition != null && !questDefinition.Hidden;
		// -1 marks no owning empire; GetWinnerTeam returns empty for it.
		this.EmpireIndex = -1;
		// -1 means not completed; FindMetaplotState reads a failed quest with TurnWhenCompleted of
		// 0 or more as LostBack.
		this.TurnWhenCompleted = -1;
	}

	/// <summary>
	/// Leaves fields at their type defaults, not the -1 markers and InProgress state the public
	/// constructor sets.
	/// </summary>
	private Quest()
	{
		this.StringVariables = new Dictionary<string, string>();
	}

	/// <summary>
	/// Raised by NotifyQuestUpdated.
	/// </summary>
	public event EventHandler QuestUpdated;

	/// <summary>
	/// Result of FindMetaplotState; the two lost values differ by whether TurnWhenCompleted was
	/// set.
	/// </summary>
	public enum MetaplotState
	{
		Unfinished,
		Won,
		LostBack,
		LostNotBack
	}

	public GameEntityGUID GUID { get; private set; }

	public QuestDefinition QuestDefinition { get; private set; }

	public StaticString GuiElementName { get; private set; }

	public ulong QuestInstanceID { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public int EmpireIndex { get; set; }

	public QuestState State { get; set; }

	public int TurnWhenStarted { get; set; }

	public int TurnWhenCompleted { get; set; }

	public bool Visible { get; set; }

	public bool IsParticipantActive { get; set; }

	// The quest's text variables ("$Name" -> value), used by its texts.
	public Dictionary<string, string> StringVariables { get; private set; }

	public StaticString Name
	{
		get
		{
			// Name, Category and SubCategory read through the definition, so they throw when it is
			// null.
			return this.QuestDefinition.Name;
		}
	}

	public StaticString Category
	{
		get
		{
			return this.QuestDefinition.Category;
		}
	}

	public StaticString SubCategory
	{
		get
		{
			return this.QuestDefinition.SubCategory;
		}
	}

	public ReadOnlyCollection<QuestStep> ReadOnlySteps
	{
		get
		{
			// The wrapper views the live steps list, so later AddStep calls show through it.
			if (this.readOnlySteps == null)
			{
				this.readOnlySteps = this.steps.AsReadOnly();
			}
			return this.readOnlySteps;
		}
	}

	/// <summary>
	/// The honor the empire gains by completing this quest: the "Honor" provider of the score
	/// provider list named after the quest definition, 0 when there is none.
	/// </summary>
	public float ComputeHonorGain(Empire empire)
	{
		// The list is looked up by the definition's name, so a quest without a matching list
		// scores 0.
		ScoreProviderListDefinition scoreProviderList = ScoreProviderEvent.GetScoreProviderListDefinitionFromName(this.QuestDefinition.Name);
		if (scoreProviderList == null || scoreProviderList.ScoreProviders == null)
		{
			return 0f;
		}
		for (int index = 0; index < scoreProviderList.ScoreProviders.Length; index++)
		{
			ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderList.ScoreProviders[index];
			// Only the "Honor" variable counts; the first one found decides the result.
			if (scoreProvider.VariableName != Quest.Honor)
			{
				continue;
			}
			// The context is static, so the lock keeps two callers from registering and clearing
			// each other's Empire.
			lock (Quest.HonorInterpreterContext)
			{
				// Registered as "Empire" so the provider's tokens can read the empire's simulation
				// object.
				Quest.HonorInterpreterContext.Register("Empire", empire.SimulationObject);
				try
				{
					// A result that cannot be converted to float throws and is logged, giving 0.
					return Convert.ToSingle(Interpreter.Execute(scoreProvider.Tokens, Quest.HonorInterpreterContext));
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return 0f;
				}
				finally
				{
					// Cleared in finally so the next call starts from an empty context, even after
					// an exception.
					Quest.HonorInterpreterContext.Clear();
				}
			}
		}
		// The list has no "Honor" provider.
		return 0f;
	}

	public static void Log(string format, params object[] args)
	{
		Diagnostics.Log(format, args);
	}

	public static void LogError(string format, params object[] args)
	{
		Diagnostics.LogError(format, args);
	}

	// The state of the empire's metaplot quest; success tells whether it was completed.
	public static void FindMetaplotState(Empire empire, out Quest.MetaplotState state, out bool success)
	{
		// These defaults are what the caller gets when the empire or the repository is missing, or
		// no metaplot quest has ended.
		state = Quest.MetaplotState.Unfinished;
		success = false;
		IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
		if (empire == null || questRepositoryService == null)
		{
			return;
		}
		// Scans every quest in the repository, of every empire.
		foreach (Quest quest in questRepositoryService)
		{
			if (quest.EmpireIndex != empire.Index || quest.SubCategory != QuestDefinition.SubCategoryMetaplot)
			{
				continue;
			}
			// When several metaplot quests match, each completed or failed one overwrites the
			// result, so the last in enumeration order wins; in-progress ones leave it as is.
			if (quest.State == QuestState.Completed)
			{
				state = Quest.MetaplotState.Won;
				success = true;
			}
			else if (quest.State == QuestState.Failed)
			{
				// Example: a failed quest with TurnWhenCompleted 42 gives LostBack, one still at
				// -1 gives LostNotBack; success stays false either way.
				state = (quest.TurnWhenCompleted >= 0) ? Quest.MetaplotState.LostBack : Quest.MetaplotState.LostNotBack;
			}
		}
	}

	/// <summary>
	/// The name of the team that the quest's empire plays for in the active minigames (empty when none).
	/// </summary>
	public StaticString GetWinnerTeam()
	{
		IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		// The index bounds check keeps an unowned quest (-1) or a stale index from reading outside
		// the empires array.
		if (minigamesManagementService == null || game == null || this.EmpireIndex < 0 || this.EmpireIndex >= game.Empires.Length)
		{
			return StaticString.Empty;
		}
		Empire empire = game.Empires[this.EmpireIndex];
		// The first active minigame that has a team for the empire decides; later ones are not
		// checked.
		for (int i = 0; i < minigamesManagementService.ActiveMinigames.Count; i++)
		{
			MinigameTeam team = minigamesManagementService.ActiveMinigames[i].GetTeam(empire);
			if (team != null)
			{
				return team.Name;
			}
		}
		return StaticString.Empty;
	}

	public void AddStep(QuestStep step)
	{
		this.steps.Add(step);
	}

	public QuestStep GetCurrentStep()
	{
		// The current step is the last one added, or null before any step exists.
		return (this.steps.Count > 0) ? this.steps[this.steps.Count - 1] : null;
	}

	public QuestStep GetStepByName(StaticString stepName)
	{
		for (int index = 0; index < this.steps.Count; index++)
		{
			// First step with that name, or null.
			if (this.steps[index].Name == stepName)
			{
				return this.steps[index];
			}
		}
		return null;
	}

	public QuestType GetQuestType()
	{
		return this.QuestDefinition.QuestType;
	}

	public bool IsInChoice()
	{
		QuestStep step = this.GetCurrentStep();
		// In a choice while the current step offers one and has not finished.
		return step != null && step.HasChoice() && step.StepState != QuestStepState.Finished;
	}

	public bool IsInForcedChoice()
	{
		QuestStep step = this.GetCurrentStep();
		// IsInChoice already rules out a null current step, so ForcedChoice is read only when step
		// is set.
		return this.IsInChoice() && step.ForcedChoice;
	}

	public bool IsWaitingForUserChoice()
	{
		QuestStep step = this.GetCurrentStep();
		// Checks the waiting state alone, without asking whether the step has a choice.
		return step != null && step.StepState == QuestStepState.WaitingForChoice;
	}

	// The objective set chosen in the first step that had a choice, or -1.
	public int GetFirstStepChoiceIndex()
	{
		for (int index = 0; index < this.steps.Count; index++)
		{
			if (this.steps[index].HasChoice())
			{
				// Example: steps A (no choice), B (choice, picked 1), C (choice, picked 0) give 1.
				return this.steps[index].ChosenObjectiveSetIndex;
			}
		}
		return -1;
	}

	public string Localize(string key)
	{
		return Gui.Localize(key);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each field takes the call's result, so the same code serves both saving and loading.
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.GuiElementName = serializer.SerializeAttribute<StaticString>("GuiElementName", this.GuiElementName);
		this.QuestInstanceID = serializer.SerializeAttribute<ulong>("QuestInstanceID", this.QuestInstanceID);
		this.ContextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.ContextGUID);
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
		this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
		this.TurnWhenStarted = serializer.SerializeAttribute<int>("TurnWhenStarted", this.TurnWhenStarted);
		this.TurnWhenCompleted = serializer.SerializeAttribute<int>("TurnWhenCompleted", this.TurnWhenCompleted);
		this.Visible = serializer.SerializeAttribute<bool>("Visible", this.Visible);
		this.IsParticipantActive = serializer.SerializeAttribute<bool>("IsParticipantActive", this.IsParticipantActive);
	}

	// The definition is written by name; a quest whose definition is gone reads back without one.
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is written as an element through its database, not among the attributes
		// above.
		this.QuestDefinition = (QuestDefinition)serializer.SerializeElement<DatabaseElementSerializer<QuestDefinition>>("QuestDefinition", new DatabaseElementSerializer<QuestDefinition>(this.QuestDefinition, Databases.GetDatabase<QuestDefinition>(false)));
		// Steps are read into and written from the same list the read-only view wraps.
		serializer.SerializeElement<QuestStep>("Steps", this.steps, "Step");
		serializer.SerializeElement<string, string>("StringVariables", this.StringVariables);
	}

	public void Load()
	{
		// Forces ReadOnlySteps to build a new wrapper on its next read.
		this.readOnlySteps = null;
	}

	public void NotifyQuestUpdated()
	{
		// With no handlers, nothing is raised.
		if (this.QuestUpdated != null)
		{
			this.QuestUpdated(this, EventArgs.Empty);
		}
	}

	public override string ToString()
	{
		return string.Format("{0} #{1}", this.QuestDefinition.Name, this.GUID);
	}
}
