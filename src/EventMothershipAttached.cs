/*
 * Mothership event raised when a mothership attaches to an exploited star system. The event node
 * is taken from the system. Which constructor is used decides IsInDecay. Only the decay
 * constructor sets EmpireWhoCausedDecayGuid, which otherwise stays 0.
 */
using Cyrotor.Unity.Game;

public class EventMothershipAttached : EventOnMothership
{
    public EventMothershipAttached(Cyrotor.Unity.Game.Empire empire, ExploitedStarSystem starSystem, Mothership mothership) : base(empire, starSystem.Node, mothership)
    {
        this.ExploitedStarSystem = starSystem;
        this.IsInDecay = false;
    }

    /// <summary>
    /// Decay variant; it records the GUID of the empire responsible for the decay.
    /// </summary>
    public EventMothershipAttached(Cyrotor.Unity.Game.Empire empire, ExploitedStarSystem starSystem, Mothership mothership, ulong empireWhoCausedDecayGuid) : base(empire, starSystem.Node, mothership)
    {
        this.ExploitedStarSystem = starSystem;
        this.IsInDecay = true;
        this.EmpireWhoCausedDecayGuid = empireWhoCausedDecayGuid;
    }

    public ulong EmpireWhoCausedDecayGuid { get; private set; }

    public ExploitedStarSystem ExploitedStarSystem { get; protected set; }

    /// <summary>
    /// Read live from the mothership on each access, so it follows later ownership changes.
    /// </summary>
    public Empire ExploiterEmpire
    {
        get
        {
            return this.Mothership.Empire;
        }
    }

    public bool IsInDecay { get; private set; }
}
