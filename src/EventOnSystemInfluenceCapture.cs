/*
 * Base for colonized system capture events by influence. The other empire is passed as instigator.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnSystemInfluenceCapture : EventOnColonizedStarSystem
{
    public EventOnSystemInfluenceCapture(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire) : base(empire, otherEmpire, colonizedStarSystem)
    {
    }

    /// <summary>
    /// Read from the system on each access, so it reflects the current influencer rather than the
    /// one at capture.
    /// </summary>
    public ColonizedStarSystem SystemWhichInfluences
    {
        get
        {
            return this.ColonizedStarSystem.SystemWhichInfluences;
        }
    }
}
