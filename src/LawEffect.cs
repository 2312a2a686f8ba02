using Cyrotor;

/// <summary>
/// One effect a law has while it is active; subclasses say what it does.
/// </summary>
public class LawEffect
{
	public StaticString Name { get; set; }
}
