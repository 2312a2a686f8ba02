/// <summary>
/// A hacking operation to draw, from the given step on.
/// </summary>
public struct HackingOperationRenderingInfo
{
	public HackingOperation Operation;

	public int StartingStep;

	public HackingOperationRenderingInfo(HackingOperation operation, int startingStep)
	{
		this.Operation = operation;
		this.StartingStep = startingStep;
	}
}
