/// <summary>
/// A battle view entity whose model has animators driven by the battle.
/// </summary>
public interface IAnimatorsHandler
{
}
