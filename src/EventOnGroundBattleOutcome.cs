/*
 * Base for ground battle outcome events. The event sits on the defender's node, with the other
 * empire as instigator.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnGroundBattleOutcome : EventOnGameNode
{
    public EventOnGroundBattleOutcome(Empire empire, Empire otherEmpire, GroundBattle groundBattle) : base(empire, otherEmpire, groundBattle.DefenderNode)
    {
        this.GroundBattle = groundBattle;
    }

    public GroundBattle GroundBattle { get; private set; }
}
