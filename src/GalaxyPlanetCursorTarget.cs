/*
 * Cursor target for a planet in the galaxy view. It caches the planet entity on Awake and adds its
 * mouse key while highlighted. A left click while the system-management view level is shown
 * requests the planet overview level for this planet. Clicks are ignored when the mouse is over
 * the interface or over a hovered population in the planet labels window.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class GalaxyPlanetCursorTarget : GalaxyEntityCursorTarget<AbstractGalaxyPlanet>
{
	public AbstractGalaxyPlanet GalaxyPlanet { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		this.GalaxyPlanet = base.Entity;
	}

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		if (highlighted)
		{
			base.AddMouseKey(GalaxyPlanetCursorTarget.ClassNameMouseKey);
			return;
		}
		base.RemoveMouseKeyAdded();
	}

	protected override void OnCursorClick(MouseButton mouseButton)
	{
		base.OnCursorClick(mouseButton);
		// This is checked after the base click handling, so only the view-level change is skipped.
		if (AgeManager.Instance.MouseCovered)
		{
			return;
		}
		if (global::Gui.GuiService != null)
		{
			PlanetLabelsWindow_SystemManagement window = global::Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(true);
			if (window != null && window.HasPopulationHovered())
			{
				return;
			}
		}
		IViewService service = Services.GetService<IViewService>();
		if (service != null && service.CurrentView != null)
		{
			GalaxyView galaxyView = service.CurrentView as GalaxyView;
			// The exact type comparison means view levels derived from
			// GalaxyViewLevel_SystemManagement do not trigger the change.
			if (galaxyView != null && mouseButton == MouseButton.Left && galaxyView.GalaxyViewLevelCurrent.GetType() == typeof(GalaxyViewLevel_SystemManagement))
			{
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetOverview), new object[]
				{
					this.GalaxyPlanet
				});
			}
		}
	}

	private static readonly Cyrotor.StaticString ClassNameMouseKey = new Cyrotor.StaticString("GalaxyPlanetCursorTarget");
}
