/*
 * Node event about a garrison.
 */
using Cyrotor.Unity.Game;

public class EventOnGarrison : EventOnGameNode
{
    /// <summary>
    /// The node is resolved from the garrison once, at construction; later moves of the garrison do
    /// not change GameNode.
    /// </summary>
    public EventOnGarrison(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Garrison garrison) : base(empire, initiator, garrison.GetGameNode())
    {
        this.Garrison = garrison;
    }

    public EventOnGarrison(Cyrotor.Unity.Game.Empire empire, Garrison garrison) : base(empire, garrison.GetGameNode())
    {
        this.Garrison = garrison;
    }

    public Garrison Garrison { get; private set; }
}
