/*
 * Records a per-turn resource payment between two empires, with its total and remaining turns.
 * Each empire is kept both as an object and as an index; only the indices, the resource, the
 * amounts, the durations and the source are written. After reading, LoadGame looks the indices up
 * in the game's empire array. RemainingDuration starts equal to TotalDuration and is the only
 * duration outside code can set.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// A resource one empire pays another every turn for a number of turns (e.g. after a forced
/// truce). Saved with the empire indices; LoadGame finds the empires again.
/// </summary>
public class DiplomaticTribute : ISerializable
{
	/// <summary>
	/// -1 means no empire; LoadGame skips such an index and leaves that empire as it was.
	/// </summary>
	private int empireWhichProvidesIndex = -1;

	private int empireWhichReceivesIndex = -1;

	public DiplomaticTribute()
	{
	}

	public DiplomaticTribute(Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float resourceAmountPerTurn, int duration, DiplomaticTribute.Source tributeSource)
	{
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
		// Indices are taken now so a tribute that was built rather than loaded still saves them; a
		// null empire stores -1.
		this.empireWhichProvidesIndex = (empireWhichProvides != null) ? empireWhichProvides.Index : -1;
		this.empireWhichReceivesIndex = (empireWhichReceives != null) ? empireWhichReceives.Index : -1;
		this.ResourceName = resourceName;
		this.ResourceAmountPerTurn = resourceAmountPerTurn;
		this.TotalDuration = duration;
		this.RemainingDuration = duration;
		this.TributeSource = tributeSource;
	}

	public enum Source
	{
		ForceTruce
	}

	public Empire EmpireWhichProvides { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public StaticString ResourceName { get; private set; }

	public float ResourceAmountPerTurn { get; private set; }

	public int TotalDuration { get; private set; }

	public int RemainingDuration { get; set; }

	public DiplomaticTribute.Source TributeSource { get; private set; }

	public float ResourceAmountTotal
	{
		get
		{
			// Uses the total, not the remaining turns: e.g. 5 per turn over 10 turns gives 50,
			// however many turns have been paid.
			return this.ResourceAmountPerTurn * this.TotalDuration;
		}
	}

	public void LoadGame(Game game)
	{
		// Without a game or an empire array nothing is looked up and both empire properties stay
		// as they were.
		if (game == null || game.Empires == null)
		{
			return;
		}
		// An index outside the array keeps the current empire; an element that is not an Empire
		// gives null through the as cast.
		if (this.empireWhichProvidesIndex >= 0 && this.empireWhichProvidesIndex < game.Empires.Length)
		{
			this.EmpireWhichProvides = game.Empires[this.empireWhichProvidesIndex] as Empire;
		}
		if (this.empireWhichReceivesIndex >= 0 && this.empireWhichReceivesIndex < game.Empires.Length)
		{
			this.EmpireWhichReceives = game.Empires[this.empireWhichReceivesIndex] as Empire;
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each call writes the current value when saving and returns the stored value when
		// reading, so assigning the result back serves both modes.
		this.empireWhichProvidesIndex = serializer.SerializeAttribute<int>("EmpireWhichProvides", this.empireWhichProvidesIndex);
		this.empireWhichReceivesIndex = serializer.SerializeAttribute<int>("EmpireWhichReceives", this.empireWhichReceivesIndex);
		string resourceName = serializer.SerializeAttribute<string>("ResourceName", (this.ResourceName != null) ? this.ResourceName.ToString() : null);
		// A missing name reads back as null rather than as a StaticString built from null.
		this.ResourceName = (resourceName != null) ? new StaticString(resourceName) : null;
		this.ResourceAmountPerTurn = serializer.SerializeAttribute<float>("ResourceAmountPerTurn", this.ResourceAmountPerTurn);
		this.TotalDuration = serializer.SerializeAttribute<int>("TotalDuration", this.TotalDuration);
		this.RemainingDuration = serializer.SerializeAttribute<int>("RemainingDuration", this.RemainingDuration);
		this.TributeSource = serializer.SerializeAttribute<DiplomaticTribute.Source>("Source", this.TributeSource);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
