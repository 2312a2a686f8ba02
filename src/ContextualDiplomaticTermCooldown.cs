using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// A contextual term two empires used on a context, and the turns before they may use it there again.
/// </summary>
public class ContextualDiplomaticTermCooldown
{
	private ContextualDiplomaticTermCooldown()
	{
	}

	public ContextualDiplomaticTermCooldown(StaticString termName, int firstEmpireIndex, int secondEmpireIndex, GameEntityGUID contextGUID, int remainingTurns)
	{
		this.TermName = termName;
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.ContextGUID = contextGUID;
		this.RemainingTurns = remainingTurns;
	}

	public StaticString TermName { get; private set; }

	public int FirstEmpireIndex { get; private set; }

	public int SecondEmpireIndex { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public int RemainingTurns { get; set; }
}
