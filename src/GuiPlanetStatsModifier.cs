using Cyrotor.Unity.Framework;

/// <summary>
/// Display data, looked up by planet tag, that adjusts what a planet's scan view shows.
/// </summary>
public class GuiPlanetStatsModifier : DatatableElement
{
}
