/*
 * Game event with no fields, so its type alone carries the signal.
 */
using Cyrotor.Unity.Event;

public class EventGroundBattleStrategySelected : GameEvent { }
