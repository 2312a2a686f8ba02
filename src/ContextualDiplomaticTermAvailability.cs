using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// A contextual term that became available between two empires on a context.
/// </summary>
public class ContextualDiplomaticTermAvailability
{
	private ContextualDiplomaticTermAvailability()
	{
	}

	public ContextualDiplomaticTermAvailability(StaticString termName, int firstEmpireIndex, int secondEmpireIndex, GameEntityGUID contextGUID)
	{
		this.TermName = termName;
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.ContextGUID = contextGUID;
	}

	public StaticString TermName { get; private set; }

	public int FirstEmpireIndex { get; private set; }

	public int SecondEmpireIndex { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }
}
