/*
 * Base truce event carrying the terms of a forced truce for an empire. The terms are diplomatic
 * tributes, winner and loser compensations per entity keyed by entity GUID, a war exhaust value
 * and a total compensation for that exhaust. The answered and proposed events derive from it.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventForceTruce : EmpireEvent
{
  /// <summary>
  /// The array and the lists are stored by reference, so later changes made by the caller show
  /// through this event.
  /// </summary>
  public EventForceTruce(Empire empire, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation) : base(empire, new object[0])
  {
    this.DiplomaticTributes = diplomaticTributes;
    this.WinnerCompensationsPerEntity = winnerCompensationsPerEntity;
    this.LooserCompensationsPerEntity = looserCompensationsPerEntity;
    this.WarExhaust = warExhaust;
    this.TotalWarExhaustCompensation = totalWarExhaustCompensation;
  }

  public DiplomaticTribute[] DiplomaticTributes { get; private set; }

  public List<KeyValuePair<GameEntityGUID, float>> WinnerCompensationsPerEntity { get; private set; }

  public List<KeyValuePair<GameEntityGUID, float>> LooserCompensationsPerEntity { get; private set; }

  public float WarExhaust { get; private set; }

  public float TotalWarExhaustCompensation { get; private set; }
}
