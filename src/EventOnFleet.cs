/*
 * Base for garrison events whose garrison is a fleet.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnFleet : EventOnGarrison, IEventOnFleet
{
    /// <summary>
    /// The Garrison casts select the garrison-based base constructors.
    /// </summary>
    public EventOnFleet(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Fleet fleet) : base(empire, initiator, (Garrison)fleet)
    {
    }

    public EventOnFleet(Cyrotor.Unity.Game.Empire empire, Fleet fleet) : base(empire, (Garrison)fleet)
    {
    }

    /// <summary>
    /// Returns null if the stored garrison is not a Fleet.
    /// </summary>
    public Fleet Fleet
    {
        get
        {
            return this.Garrison as Fleet;
        }
    }
}
