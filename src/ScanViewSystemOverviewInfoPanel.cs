/*
 * Shows the name and details of the selected star system, with an underline drawn from the name
 * label to the system's position on screen. Load finds the "SystemRank" caption group for the bar
 * graph and creates the three underline points. Bind chooses which sub-panels to fill based on who
 * owns the system and its state. Refresh moves the underline's last point onto the system as the
 * camera moves.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScanViewSystemOverviewInfoPanel : GuiPanel
{
	public static readonly StaticString BarGraphName = "SystemRank";

	public ScanViewSystemOverviewFidsiLabelsPanel FidsiLabelsPanel;
	public ScanViewSystemEmpireRankBarGraph BarGraph;
	public AgePrimitiveLabel SystemNameLabel;
	public AgePrimitiveCurve NameUnderline;
	public ScanViewSystemGlobalRankHistogram GlobalRankHistogram;
	public AgePrimitiveLabel InformationInaccessibleLabel;

	public bool CanShowInfos { get; private set; }

	public void Load(StarSystemOverviewScanViewGuiElement guiElement)
	{
		base.Load();
		this.FidsiLabelsPanel.Load();

		ScanViewCaptionGroupGuiElement barGraphCaptionGroup = null;
		// This finds the first caption group named BarGraphName. It stays null if none matches and
		// is passed to the bar graph as it is.
		for (int i = 0; i < guiElement.ScanViewCaptionGroupGuiElements.Length; i++)
		{
			ScanViewCaptionGroupGuiElement scanViewCaptionGroupGuiElement = guiElement.ScanViewCaptionGroupGuiElements[i];
			if (scanViewCaptionGroupGuiElement.Name == BarGraphName)
			{
				barGraphCaptionGroup = scanViewCaptionGroupGuiElement;
				break;
			}
		}

		this.BarGraph.Load(barGraphCaptionGroup, guiElement.EmpireRankingProperties);

		// The first point is the label's bottom-right corner and the second is its bottom-left
		// edge at x = 0.
		this.NameUnderline.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = new Vector2(this.SystemNameLabel.AgeTransform.X + this.SystemNameLabel.AgeTransform.Width, this.SystemNameLabel.AgeTransform.Y + this.SystemNameLabel.AgeTransform.Height),
		});

		this.NameUnderline.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = new Vector2(0f, this.SystemNameLabel.AgeTransform.Y + this.SystemNameLabel.AgeTransform.Height),
		});

		// The third point is a placeholder whose position Refresh sets to the system's screen
		// position.
		this.NameUnderline.AddPoint(new AgePrimitiveCurve.CurvePoint());
	}

	public override void Unload()
	{
		// Teardown runs in the reverse order of Load, with the underline points removed first.
		this.NameUnderline.RemovePointRange(0, this.NameUnderline.PointCount);
		this.BarGraph.Unload();
		this.FidsiLabelsPanel.Unload();
		base.Unload();
	}

	public void Bind(IColonizedStarSystemRepositoryService colonizedStarSystemRepository, ColonizedStarSystem colonizedStarSystem)
	{
		this.CanShowInfos = true;
		this.SystemNameLabel.Text = colonizedStarSystem.LocalizedName;
		this.NameUnderline.AgeTransform.Visible = true;

		// Ranking graphs are only shown for the player's own colonies.
		if (colonizedStarSystem.Empire == Gui.PlayerEmpire && colonizedStarSystem.State == StarSystemState.Colony)
		{
			this.BarGraph.Bind(colonizedStarSystemRepository, colonizedStarSystem);
			this.GlobalRankHistogram.Bind(colonizedStarSystem);
			this.FidsiLabelsPanel.BindStarSystem(colonizedStarSystem);
		}
		else
		{
			this.BarGraph.Unbind();
			this.GlobalRankHistogram.Unbind();
			ColonizedStarSystem playerGhost;
			// For a system the player does not own, FIDSI labels are shown if the player has a
			// Ghost-state record at the same node or if the system has traitors for the player.
			bool isGhost = colonizedStarSystemRepository.TryGetValue(Gui.PlayerEmpire, colonizedStarSystem.NodePosition, out playerGhost) && playerGhost.State == StarSystemState.Ghost;
			int traitorsCount = colonizedStarSystem.GetTraitorsCount(Gui.PlayerEmpire);
			if (isGhost || traitorsCount > 0)
			{
				this.FidsiLabelsPanel.BindStarSystem(colonizedStarSystem);
			}
			else
			{
				this.FidsiLabelsPanel.UnbindStarSystem();
			}
		}

		// The "inaccessible" label shows whenever the system is not the player's, even when FIDSI
		// labels were bound above.
		this.InformationInaccessibleLabel.Visible = !(colonizedStarSystem.Empire == Gui.PlayerEmpire);
	}

	public void Unbind()
	{
		this.CanShowInfos = false;
		this.NameUnderline.AgeTransform.Visible = false;
		this.FidsiLabelsPanel.UnbindStarSystem();
		this.BarGraph.Unbind();
		this.GlobalRankHistogram.Unbind();
	}

	public void Refresh(ColonizedStarSystem colonizedStarSystem)
	{
		Vector2 starSystemScreenPosition = (Vector2)Gui.GetCamera().WorldToScreenPoint(colonizedStarSystem.GalaxyPosition);
		// Screen-space y counts up from the bottom and is flipped to count down from the top. For
		// example, on a 1080-pixel-high screen, y 200 becomes 880. The point is then made relative
		// to this panel.
		starSystemScreenPosition.y = Screen.height - starSystemScreenPosition.y;

		starSystemScreenPosition.x -= this.AgeTransform.X;
		starSystemScreenPosition.y -= this.AgeTransform.Y;

		this.NameUnderline.SetPointPositionAt(this.NameUnderline.PointCount - 1, starSystemScreenPosition);

		this.FidsiLabelsPanel.RefreshAllLabelsPositionAndSize();
	}
}
