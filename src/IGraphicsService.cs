/// <summary>
/// Marks the services that draw in the galaxy view.
/// </summary>
public interface IGraphicsService
{
}
