/*
 * Game event for a victory condition. It keeps only the definition's name, not the definition.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnVictoryCondition : GameEvent
{
    public EventOnVictoryCondition(VictoryConditionDefinition victoryConditionDefinition)
    {
        this.VictoryType = victoryConditionDefinition.Name;
    }

    public StaticString VictoryType { get; private set; }
}
