// Stand-in for the framework's GUI: a movie surface keeps the state set on it; nothing is drawn.
public class AgePrimitiveAVProMovie : AgePrimitive
{

	public string MovieName { get; set; }

	public bool Paused { get; private set; }

	public void PauseMovie()
	{
		this.Paused = true;
	}

	public void ResumeMovie()
	{
		this.Paused = false;
	}
}
