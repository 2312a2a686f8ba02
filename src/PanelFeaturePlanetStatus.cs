/*
 * Builds a multi-line planet status text for a target exposing IPlanetStatusProvider by adding
 * localized lines, each after a newline. It starts from the status text, then adds lines for a
 * unique planet and for a ghost colony in a system the player knows. It then adds either a
 * pirate-lair note or, for destroyed planets when the content is shared, a restoration note. The
 * panel is fitted to its last visible child, with a minimum height.
 */
using UnityEngine;

public class PanelFeaturePlanetStatus : GuiPanelFeature
{
	public AgePrimitiveLabel Status;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPlanetStatusProvider planetStatusProvider = this.target as IPlanetStatusProvider;
		if (planetStatusProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPlanetStatusProvider.", this.target);
			return;
		}
		// The key is built from the enum name. For example, status Destroyed gives
		// "%PlanetStatusDestroyedDescription".
		string statusText = Gui.Localize("%PlanetStatus" + planetStatusProvider.PlanetStatus.ToString() + "Description");
		if (planetStatusProvider.PlanetIsUnique)
		{
			statusText = statusText + "\n" + Gui.Localize("%PlanetStatusUniquePlanetDescription");
		}
		// Ghost lines appear only when the player's visibility of the ghost's star system is at
		// least Known.
		if (planetStatusProvider.GhostColonizedPlanet != null && planetStatusProvider.GhostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
		{
			// A ghost owned by the player gets a plain line. Any other ghost names its leader and
			// faction, plus a hint chosen by whether the player owns the ghost's system.
			if (planetStatusProvider.GhostColonizedPlanet.Empire == Gui.PlayerEmpire)
			{
				statusText = statusText + "\n" + Gui.Localize("%PlanetStatusGhostDescription");
			}
			else
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(planetStatusProvider.GhostColonizedPlanet.Empire);
				Gui.AssertNotNull(guiEmpire);
				statusText = statusText + "\n" + Gui.Localize("%PlanetStatusGhostByDescription", guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true));
				// A null star system counts as not owned, so the other-system hint is shown.
				bool isGhostOnOwnSystem = planetStatusProvider.GhostColonizedPlanet.ColonizedStarSystem != null && planetStatusProvider.GhostColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire;
				statusText = statusText + "\n" + Gui.Localize((!isGhostOnOwnSystem) ? "%HowToDestroyGhostOnOtherSystemDescription" : "%HowToDestroyGhostOnOwnSystemDescription");
			}
		}
		if (planetStatusProvider.PlanetIsInPirateLairSystem)
		{
			statusText = statusText + "\n" + Gui.Localize("%PlanetUncolonizableInPirateLairSystemDescription");
		}
		else
		{
			IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
			Gui.AssertNotNull(service);
			// The restoration note applies only to destroyed planets, and only outside pirate-lair
			// systems.
			if (planetStatusProvider.PlanetStatus == GuiPlanet.PlanetStatuses.Destroyed && service.IsShared(DownloadableContent16.ReadOnlyName))
			{
				statusText += "\n";
				if (planetStatusProvider.PlanetIsUnique)
				{
					statusText += Gui.Localize("%PlanetStatusUniquePlanetCantBeRestoredDescription");
				}
				else
				{
					// Unique planets cannot be restored. Other planets get a note naming the
					// terraformer module's localized title.
					statusText += Gui.Localize("%PlanetStatusCanBeRestoredDescription", (object)Gui.GetLocalizedTitle("ModuleSupportJuggernautTerraformer2", true));
				}
			}
			Status.Text = statusText;
		}
		// Assigned on every path, so the pirate-lair text also reaches the label.
		Status.Text = statusText;
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
