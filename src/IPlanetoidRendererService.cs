/// <summary>
/// Draws the planets and moons of a renderer context.
/// </summary>
public interface IPlanetoidRendererService
{
}
