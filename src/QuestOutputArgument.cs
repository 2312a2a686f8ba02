using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A quest node output: the name of a quest variable the node writes to once it is bound.
/// </summary>
public class QuestOutputArgument : ISerializable
{
	public QuestOutputArgument()
	{
	}

	public QuestOutputArgument(StaticString varName, QuestVariable variable)
	{
		this.VarName = varName;
		this.OutputVariable = variable;
	}

	public StaticString VarName { get; set; }

	public QuestVariable OutputVariable { get; private set; }

	public bool IsValid
	{
		get
		{
			return this.OutputVariable != null;
		}
	}

	public bool TryGetValue<T>(out T value)
	{
		return QuestInputArgument.TryConvert<T>(this.OutputVariable, out value);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.VarName = serializer.SerializeAttribute<StaticString>("VarName", this.VarName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
