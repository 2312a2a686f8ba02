/// <summary>
/// Where a battle simulation writes what happened, in time order.
/// </summary>
public interface IEncounterReportInstructionsContainer
{
	double LastInstructionStartTime { get; }

	void AddInstruction(EncounterReportInstruction instruction);
}
