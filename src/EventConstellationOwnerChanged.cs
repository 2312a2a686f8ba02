using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The control of a constellation changed, as seen by one empire.
/// </summary>
public class EventConstellationOwnerChanged : EmpireEvent
{
	public EventConstellationOwnerChanged(Empire empire, Constellation constellation, bool contestantLostControl, bool hadPreviousContestant) : base(empire, constellation)
	{
		this.Constellation = constellation;
		this.ContestantLostControl = contestantLostControl;
		this.HadPreviousContestant = hadPreviousContestant;
	}

	public Constellation Constellation { get; private set; }

	// True when the empire the event is for lost the control.
	public bool ContestantLostControl { get; private set; }

	public bool HadPreviousContestant { get; private set; }
}
