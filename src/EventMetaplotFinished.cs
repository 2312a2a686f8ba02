/*
 * Game event that carries no data, so its type alone is the signal.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventMetaplotFinished : GameEvent
{
}
