using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventForceTruceProposed : EventForceTruce
{
  /// <summary>
  /// Forced truce event naming the proposing empire and the GUID of the war instance it refers to.
  /// All tribute, compensation and exhaust arguments go unchanged to EventForceTruce, which stores
  /// them before these two properties are set.
  /// </summary>
  public EventForceTruceProposed(Empire empire, Empire empireWhichProposes, GameEntityGUID warInstanceGUID, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation) : base(empire, diplomaticTributes, winnerCompensationsPerEntity, looserCompensationsPerEntity, warExhaust, totalWarExhaustCompensation)
  {
    this.WarInstanceGUID = warInstanceGUID;
    this.EmpireWhichProposes = empireWhichProposes;
  }

  public GameEntityGUID WarInstanceGUID { get; private set; }

  public Empire EmpireWhichProposes { get; private set; }
}
