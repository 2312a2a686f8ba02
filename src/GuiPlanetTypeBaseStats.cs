using Cyrotor.Unity.Framework;

/// <summary>
/// Display data of a planet type for the planet scan view, looked up by planet type name.
/// </summary>
public class GuiPlanetTypeBaseStats : DatatableElement
{
}
