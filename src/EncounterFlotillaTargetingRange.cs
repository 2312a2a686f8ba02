/// <summary>
/// The targeting range a flotilla fights at during one battle phase.
/// </summary>
public class EncounterFlotillaTargetingRange
{
	public EncounterFlotillaTargetingRange(int phaseIndex, string rangeName)
	{
		this.PhaseIndex = phaseIndex;
		this.RangeName = rangeName;
	}

	public int PhaseIndex { get; private set; }

	public string RangeName { get; private set; }
}
