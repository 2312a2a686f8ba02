using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

/// <summary>
/// View level of one star system, activated with the galaxy star system to show.
/// </summary>
public class GalaxyViewLevel_SystemManagement : GalaxyViewLevel, IStarSystemGalaxyViewLevel
{
	public GalaxyStarSystem StarSystem { get; private set; }

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active && parameters != null && parameters.Length > 0 && parameters[0] is GalaxyStarSystem)
		{
			this.StarSystem = (GalaxyStarSystem)parameters[0];
		}
	}

	// The planets of the system are picked with the star system cursor while the level is focused.
	public override void Focus(bool focused)
	{
		base.Focus(focused);
		ICursorService cursorService = Services.GetService<ICursorService>();
		if (cursorService != null)
		{
			if (focused)
			{
				cursorService.ChangeCursor(typeof(StarSystemCursor), new object[0]);
			}
			else
			{
				cursorService.ResetCursorToNull();
			}
		}
	}
}
