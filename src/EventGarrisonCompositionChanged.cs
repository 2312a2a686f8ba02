/*
 * Garrison event whose Discreet flag is set by the caller and passed through unchanged.
 */
using Cyrotor.Unity.Game;

public class EventGarrisonCompositionChanged : EventOnGarrison
{
  public EventGarrisonCompositionChanged(Cyrotor.Unity.Game.Empire empire, Garrison garrison, bool discreet) : base(empire, garrison)
  {
    this.Discreet = discreet;
  }

  public bool Discreet { get; private set; }
}
