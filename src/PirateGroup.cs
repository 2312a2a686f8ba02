/*
 * Pirate panel for one game node. It shows the pirate empire's tinted image, the power level with
 * a gauge of progress inside the current level, and a countdown to the next fleet spawn. Bind must
 * run before Refresh or RefreshTimerLabel, because both read the pirate service and the node that
 * Bind stores; Unbind clears them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PirateGroup : GuiBehaviour
{
	public AgeTransform PirateFleetTimerGroup;

	public AgeTransform PiratePowerGroup;

	public AgePrimitiveImage PirateEmpireImage;

	public AgePrimitiveLabel PirateFleetTimerLabel;

	public AgePrimitiveLabel PiratePowerLabel;

	public ProgressCircularGauge PiratePowerGauge;

	private static readonly StaticString StarSystemPirateFleetDescription = "%StarSystemPirateFleetDescription";

	private static readonly StaticString StarSystemPirateFleetCountMaxedDescription = "%StarSystemPirateFleetCountMaxedDescription";

	private IPiratesManagementService pirateService;

	private string pirateIconString;

	public GuiEmpire GuiPirateEmpire { get; private set; }

	public GameNode GameNode { get; private set; }

	public void Bind(GameNode gameNode)
	{
		pirateService = Services.GetService<IPiratesManagementService>();
		Gui.AssertNotNull(pirateService);
		GuiPirateEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(pirateService.PirateEmpire);
		Gui.AssertNotNull(GuiPirateEmpire);
		GameNode = gameNode;
		Gui.AssertNotNull(GameNode);
		PirateEmpireImage.Image = GuiPirateEmpire.GetImage(Gui.ImageSize.Medium);
		PirateEmpireImage.TintColor = GuiPirateEmpire.Color;
	}

	public void Unbind()
	{
		GameNode = null;
		GuiPirateEmpire = null;
		pirateService = null;
	}

	public void Refresh()
	{
		// The timer and power sub-groups mirror the panel's visibility; when the panel is hidden,
		// no values are recomputed.
		PirateFleetTimerGroup.Visible = base.AgeTransform.Visible;
		PiratePowerGroup.Visible = base.AgeTransform.Visible;
		if (base.AgeTransform.Visible)
		{
			PiratePowerLabel.Text = pirateService.PowerLevel.PowerLevel.ToString();
			if (PirateFleetTimerLabel.AgeTransform.Width != PirateFleetTimerGroup.Width)
			{
				PirateFleetTimerGroup.Width = PirateFleetTimerLabel.AgeTransform.Width;
			}
			// Both values are truncated to int and offset by the level minimum, so the gauge fills
			// within the level. With stock 130, minimum 100 and next threshold 160, it shows 30 of
			// 60.
			int powerPointsInLevel = (int)pirateService.PowerPointsStock - (int)pirateService.PowerLevel.MinimumPowerPointsStock;
			int nextThresholdInLevel = (int)pirateService.GetNextPowerPointsThreshold() - (int)pirateService.PowerLevel.MinimumPowerPointsStock;
			PiratePowerGauge.Refresh(powerPointsInLevel, nextThresholdInLevel);
			IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
			// The panel is interactive only when the content named by DownloadableContent9 is
			// shared and the player's empire is not a pirate hater.
			base.AgeTransform.Enable = service.IsShared(DownloadableContent9.ReadOnlyName) && !Gui.PlayerEmpire.IsPirateHater;
		}
	}

	public void RefreshTimerLabel()
	{
		string text = string.Empty;
		PirateLair pirateLair = null;
		// The scan continues after a match, so the last lair on this node is the one used.
		for (int i = 0; i < pirateService.Lairs.Count; i++)
		{
			if (pirateService.Lairs[i].Node.GUID == GameNode.GUID)
			{
				pirateLair = pirateService.Lairs[i];
			}
		}
		PirateFleetTimerGroup.AgeTooltip.Content = Gui.Localize(StarSystemPirateFleetDescription);
		// A lair at its fleet cap shows "-" with the maxed tooltip. Otherwise the spawn counter is
		// shown, with zero or negative values displayed as 1 turn.
		if (pirateLair != null && pirateLair.PirateFleetCount >= pirateLair.MaximumPirateFleetCount)
		{
			text = "-";
			PirateFleetTimerGroup.AgeTooltip.Content = Gui.Localize(StarSystemPirateFleetCountMaxedDescription);
		}
		else if (pirateService.TurnsBeforeFleetSpawn <= 0)
		{
			text = "1[turn]";
		}
		else
		{
			text = pirateService.TurnsBeforeFleetSpawn + "[turn]";
		}
		PirateFleetTimerLabel.Text = text;
		PirateFleetTimerGroup.Visible = base.AgeTransform.Visible;
	}
}
