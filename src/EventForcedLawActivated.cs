/*
 * Law activation event whose ToString labels the law as forced. It uses the definition name held
 * by EventLawActivated.
 */
using Cyrotor.Unity.Game;

public class EventForcedLawActivated : EventLawActivated
{
  public EventForcedLawActivated(Cyrotor.Unity.Game.Empire empire, LawDefinition lawDefinition) : base(empire, lawDefinition) { }

  public override string ToString()
  {
    return string.Format("Forced law '{0}' activated.", this.LawDefinition.Name);
  }
}
