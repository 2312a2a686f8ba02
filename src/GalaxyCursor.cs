using Cyrotor.Unity.View;

/// <summary>
/// Default cursor of the galaxy view; the specialised galaxy cursors derive from it.
/// </summary>
public class GalaxyCursor : Cyrotor.Unity.View.Cursor
{
}
