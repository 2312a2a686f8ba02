// Stand-in for the framework's GUI animation: Typewriter modifier keeps the values set on it.
public class AgeModifierTypewriter : AgeModifier
{

	public AgePrimitiveLabel ControlLabel { get; set; }

	public bool Completed { get; set; } = true;

	public void SetupModifier(string text, float startDelay, float charactersPerSecond)
	{
		this.StartDelay = startDelay;
		this.Completed = false;
	}

	public void ResetToEnd()
	{
		this.Completed = true;
		this.Running = false;
	}

	public void ResetToEndAndUpdate()
	{
		this.ResetToEnd();
	}
}
