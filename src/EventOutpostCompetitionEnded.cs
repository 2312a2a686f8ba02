/*
 * Star system event reporting which empire won an outpost competition and which lost.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public class EventOutpostCompetitionEnded : EventOnStarSystemNode
{
    public EventOutpostCompetitionEnded(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire winnerEmpire, List<Empire> loserEmpires) : base(empire, colonizedStarSystem.Node)
    {
        this.WinnerEmpire = winnerEmpire;
        this.LoserEmpires = loserEmpires;
    }

    public List<Empire> LoserEmpires { get; private set; }

    public Empire WinnerEmpire { get; private set; }

    /// <summary>
    /// Returns a new array on each call, so callers can change it without touching LoserEmpires. It
    /// throws if LoserEmpires is null.
    /// </summary>
    public Empire[] GetLoserEmpires()
    {
        return this.LoserEmpires.ToArray();
    }
}
