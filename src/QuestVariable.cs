using Cyrotor;

/// <summary>
/// A named value a quest shares between the nodes of its execution tree.
/// </summary>
public class QuestVariable
{
	// Marks an output that was cleared on purpose, as opposed to one never written.
	public static readonly object Null = new object();

	public QuestVariable(StaticString name)
	{
		this.Name = name;
	}

	public QuestVariable(StaticString name, object value) : this(name)
	{
		this.Object = value;
	}

	public StaticString Name { get; private set; }

	public object Object { get; set; }
}
