/*
 * Holds the state of one contextual exchange between two empires and moves it along. The
 * constructor sets the opening term with the second empire to answer, SetCurrentTermDefinition
 * steps to the next term while keeping the last term and choice, and Release ends the exchange
 * once. MustBeCancelled tells whether the exchange can still go on. Saving writes the empire
 * indices, the context GUID and the names as attributes, and the current term as an element. After
 * loading, LoadGame must run to turn the indices and the GUID back into empires and a context
 * entity.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// A running contextual diplomatic exchange between two empires: the term it is on, whose turn it
/// is to answer, and the context (a system, a fleet, ...) it is about. Saved with the empires'
/// indices and the terms' names; LoadGame finds them again.
/// </summary>
public class ContextualDiplomaticExchange : IGameEntity, ISerializable
{
	public const string EmpireWithChoiceToken = "$EmpireWithChoice";

	public const string OtherEmpireToken = "$OtherEmpire";

	public const string ContextToken = "$Context";

	private IGameEntity context;

	/// <summary>
	/// These stay -1 until SerializeAttributes stores the saved indices; LoadGame reads them only
	/// while FirstEmpire is null.
	/// </summary>
	private int firstEmpireIndex = -1;

	private int secondEmpireIndex = -1;

	public ContextualDiplomaticExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, IGameEntity context, ContextualDiplomaticTermDefinition definition, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts)
	{
		this.GUID = guid;
		this.FirstEmpire = firstEmpire;
		this.SecondEmpire = secondEmpire;
		this.context = context;
		// Only the GUID is saved, so it is kept beside the entity; an exchange without a context
		// stores GameEntityGUID.Zero.
		this.ContextGUID = (context != null) ? context.GUID : GameEntityGUID.Zero;
		this.MoodMessageOverride = moodMessageOverride;
		// A null dictionary becomes an empty one, so DynamicEffectContextsCount and later lookups
		// can read it.
		this.DynamicEffectContexts = dynamicEffectContexts ?? new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
		this.FirstTermName = (definition != null) ? definition.Name : StaticString.Empty;
		// The exchange starts with the second empire to answer, so Format(false, ...) shows the
		// opening term from its side.
		this.FirstEmpireIsActive = false;
		this.CurrentTermDefinition = definition;
	}

	/// <summary>
	/// Leaves the empires, context and term unset; only the dictionary is created, so the count can
	/// still be read.
	/// </summary>
	private ContextualDiplomaticExchange()
	{
		this.DynamicEffectContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
	}

	public event EventHandler Released;

	public GameEntityGUID GUID { get; private set; }

	public Empire FirstEmpire { get; private set; }

	public Empire SecondEmpire { get; private set; }

	public int FirstEmpireIndex
	{
		get
		{
			return (this.FirstEmpire != null) ? this.FirstEmpire.Index : -1;
		}
	}

	public int SecondEmpireIndex
	{
		get
		{
			return (this.SecondEmpire != null) ? this.SecondEmpire.Index : -1;
		}
	}

	/// <summary>
	/// True when the first empire is the one to answer the current term.
	/// </summary>
	public bool FirstEmpireIsActive { get; set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public string MoodMessageOverride { get; set; }

	public Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> DynamicEffectContexts { get; private set; }

	public int DynamicEffectContextsCount
	{
		get
		{
			return this.DynamicEffectContexts.Count;
		}
	}

	public StaticString FirstTermName { get; private set; }

	public ContextualDiplomaticTermDefinition CurrentTermDefinition { get; private set; }

	public StaticString CurrentTermName
	{
		get
		{
			return (this.CurrentTermDefinition != null) ? this.CurrentTermDefinition.Name : StaticString.Empty;
		}
	}

	public StaticString LastTermName { get; private set; }

	public StaticString LastChoiceName { get; private set; }

	public bool LastChoiceWasPositive { get; private set; }

	public StaticString SelectedChoiceName { get; set; }

	public bool IsApplyingEffects { get; set; }

	public bool IsReleased { get; private set; }

	/// <summary>
	/// Replaces the tokens $EmpireWithChoice, $OtherEmpire and $Context in a localized text.
	/// </summary>
	public static string Format(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			// Null or empty text is returned as given.
			return text;
		}
		// A token whose entity is null stays in the text: when only the empire with the choice is
		// given, named Empire A, "$EmpireWithChoice asks $OtherEmpire" becomes "Empire A asks
		// $OtherEmpire".
		if (empireWithChoice != null)
		{
			text = text.Replace(ContextualDiplomaticExchange.EmpireWithChoiceToken, empireWithChoice.LocalizedName);
		}
		if (otherEmpire != null)
		{
			text = text.Replace(ContextualDiplomaticExchange.OtherEmpireToken, otherEmpire.LocalizedName);
		}
		if (context != null)
		{
			ILocalizedNameProvider nameProvider = context as ILocalizedNameProvider;
			// A context that has no localized name is written with its ToString text.
			text = text.Replace(ContextualDiplomaticExchange.ContextToken, (nameProvider != null) ? nameProvider.LocalizedName : context.ToString());
		}
		return text;
	}

	/// <summary>
	/// Formats the text as seen by the empire answering (the first empire when it is active).
	/// </summary>
	public string Format(bool firstEmpireIsActive, string text)
	{
		Empire active = firstEmpireIsActive ? this.FirstEmpire : this.SecondEmpire;
		Empire other = firstEmpireIsActive ? this.SecondEmpire : this.FirstEmpire;
		return ContextualDiplomaticExchange.Format(active, other, this.context, text);
	}

	public IGameEntity GetContext()
	{
		return this.context;
	}

	/// <summary>
	/// Moves the exchange on to the term the chosen answer leads to (none ends it).
	/// </summary>
	public void SetCurrentTermDefinition(ContextualDiplomaticTermDefinition definition, bool lastChoiceWasPositive)
	{
		// The order matters. The current term's name and the selected choice are copied to the
		// Last fields before the term is replaced and the selection cleared, so even a null
		// definition still records what was last answered.
		this.LastTermName = this.CurrentTermName;
		this.LastChoiceName = this.SelectedChoiceName;
		this.LastChoiceWasPositive = lastChoiceWasPositive;
		this.SelectedChoiceName = null;
		this.CurrentTermDefinition = definition;
	}

	/// <summary>
	/// An exchange ends when an empire left the game or its context disappeared.
	/// </summary>
	public bool MustBeCancelled()
	{
		if (this.IsReleased || this.FirstEmpire == null || this.SecondEmpire == null)
		{
			return true;
		}
		if (this.FirstEmpire.HasBeenEliminated || this.SecondEmpire.HasBeenEliminated)
		{
			return true;
		}
		// If the GUID is valid but the entity is missing, as when LoadGame found no entity for it,
		// the exchange is cancelled.
		return this.ContextGUID.IsValid && this.context == null;
	}

	/// <summary>
	/// Finds the context again by its GUID once a saved game is loaded.
	/// </summary>
	public void LoadGame(Game game)
	{
		if (this.FirstEmpire == null && this.firstEmpireIndex >= 0)
		{
			// Both empires come from game.Empires by the indices that SerializeAttributes stored.
			this.FirstEmpire = game.Empires[this.firstEmpireIndex];
			this.SecondEmpire = game.Empires[this.secondEmpireIndex];
		}
		// There is nothing to look up when the context is already held or the GUID is not valid.
		if (this.context != null || !this.ContextGUID.IsValid)
		{
			return;
		}
		IGameEntityRepositoryService repository = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity entity;
		// When the service or the entity is missing, context stays null and MustBeCancelled will
		// return true.
		if (repository != null && repository.TryGetValue(this.ContextGUID, out entity))
		{
			this.context = entity;
		}
	}

	public void Release()
	{
		// Later calls return here, so Released is raised a single time.
		if (this.IsReleased)
		{
			return;
		}
		this.IsReleased = true;
		if (this.Released != null)
		{
			this.Released(this, EventArgs.Empty);
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		// Each call's result is assigned back, so the same method serves both writing and reading.
		// The indices go to the fields rather than to the empires, which LoadGame then resolves.
		this.firstEmpireIndex = serializer.SerializeAttribute<int>("FirstEmpire", this.FirstEmpireIndex);
		this.secondEmpireIndex = serializer.SerializeAttribute<int>("SecondEmpire", this.SecondEmpireIndex);
		this.ContextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.ContextGUID);
		this.FirstEmpireIsActive = serializer.SerializeAttribute<bool>("FirstEmpireIsActive", this.FirstEmpireIsActive);
		this.MoodMessageOverride = serializer.SerializeAttribute<string>("MoodMessageOverride", this.MoodMessageOverride);
		this.FirstTermName = serializer.SerializeAttribute<StaticString>("FirstTermName", this.FirstTermName);
		this.LastTermName = serializer.SerializeAttribute<StaticString>("LastTermName", this.LastTermName);
		this.LastChoiceName = serializer.SerializeAttribute<StaticString>("LastChoiceName", this.LastChoiceName);
		this.LastChoiceWasPositive = serializer.SerializeAttribute<bool>("LastChoiceWasPositive", this.LastChoiceWasPositive);
		this.SelectedChoiceName = serializer.SerializeAttribute<StaticString>("SelectedChoiceName", this.SelectedChoiceName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The term is saved through a DatabaseElementSerializer that holds the definition
		// database, and the definition it returns becomes the current term.
		this.CurrentTermDefinition = serializer.SerializeElement<DatabaseElementSerializer<ContextualDiplomaticTermDefinition>>("CurrentTermDefinition", new DatabaseElementSerializer<ContextualDiplomaticTermDefinition>(this.CurrentTermDefinition, Cyrotor.Unity.Framework.Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false)));
	}
}
