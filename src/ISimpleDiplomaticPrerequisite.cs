/// <summary>
/// A flagged condition checked between a providing empire and a receiving empire.
/// </summary>
public interface ISimpleDiplomaticPrerequisite
{
	string[] Flags { get; }

	bool Check(Empire empireWhichProvides, Empire empireWhichReceives);
}
