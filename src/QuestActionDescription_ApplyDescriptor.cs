using Cyrotor;

/// <summary>
/// A quest action that applies a simulation descriptor, named here.
/// </summary>
public class QuestActionDescription_ApplyDescriptor : QuestActionDescription
{
	public QuestActionDescription_ApplyDescriptor(StaticString description, int duration, StaticString descriptorName)
		: base(description, duration)
	{
		this.DescriptorName = descriptorName;
	}

	public StaticString DescriptorName { get; private set; }
}
