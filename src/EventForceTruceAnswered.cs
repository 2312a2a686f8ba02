/*
 * Forced truce event recording which empire answered and the ForceTruce state of its answer. Every
 * tribute, compensation and exhaust argument is passed unchanged to EventForceTruce, which stores
 * them before State and EmpireWhichAnswered are set here.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventForceTruceAnswered : EventForceTruce
{
  public EventForceTruceAnswered(Empire empire, Empire empireWhichAnswered, ForceTruce.State state, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation) : base(empire, diplomaticTributes, winnerCompensationsPerEntity, looserCompensationsPerEntity, warExhaust, totalWarExhaustCompensation)
  {
    this.State = state;
    this.EmpireWhichAnswered = empireWhichAnswered;
  }

  public ForceTruce.State State { get; private set; }

  public Empire EmpireWhichAnswered { get; private set; }
}
