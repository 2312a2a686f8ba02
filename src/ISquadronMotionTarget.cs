/// <summary>
/// A timed-position entity with a motion follower and a settable owned meta formation.
/// </summary>
public interface ISquadronMotionTarget : IEncounterEntityWithPositionAtTime
{
	EncounterEntityMotionFollower MotionFollower { get; }

	SquadronMetaFormation OwnedMetaFormation { get; set; }
}
