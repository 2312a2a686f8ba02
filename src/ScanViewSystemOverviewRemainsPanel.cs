/*
 * Shows the first remains on a star system's planets that are flagged for the system overview,
 * with an underline drawn from the title to the system's position on screen. Load creates two
 * underline points, and Refresh moves the last one onto the system as the camera moves.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScanViewSystemOverviewRemainsPanel : GuiPanel
{
	public static readonly StaticString BarGraphName = "SystemRank";

	public AgePrimitiveImage RemainsIcon;
	public AgePrimitiveLabel RemainsTitleLabel;
	public AgePrimitiveLabel RemainsDescriptionLabel;
	public AgePrimitiveCurve Underline;

	public bool CanShowRemains
	{
		get;
		private set;
	}

	public override void Load()
	{
		base.Load();

		// The first point sits at the left edge, halfway down the title label. The second is a
		// placeholder that Refresh positions.
		this.Underline.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = new Vector2(0, this.RemainsTitleLabel.AgeTransform.Height / 2f),
		});

		this.Underline.AddPoint(new AgePrimitiveCurve.CurvePoint());
	}

	public override void Unload()
	{
		this.Underline.RemovePointRange(0, this.Underline.PointCount);
		base.Unload();
	}

	public void Bind(StarSystemNode starSystemNode)
	{
		// Planets and their remains are scanned in order, and the first visible entry wins. Any
		// later visible remains are not shown.
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			Planet planet = starSystemNode.Planets[i];
			for (int j = 0; j < planet.Remains.Count; j++)
			{
				Remains remains = planet.Remains[j];
				if (remains.Definition.VisibleInSystemOverview)
				{
					this.RemainsIcon.Image = Gui.GetTexture(remains.Definition.Name, Gui.ImageSize.Medium);
					this.RemainsTitleLabel.Text = Gui.GetTitle(remains.Definition.Name);
					this.RemainsDescriptionLabel.Text = remains.GetDescription();
					this.Underline.AgeTransform.Visible = true;
					this.CanShowRemains = true;
					return;
				}
			}
		}

		// This line is reached only when no remains are visible. The remains labels keep whatever
		// they showed before.
		this.CanShowRemains = false;
	}

	public void Unbind()
	{
		// Only the underline is hidden, and CanShowRemains keeps its last value.
		this.Underline.AgeTransform.Visible = false;
	}

	public void Refresh(StarSystemNode starSystemNode)
	{
		Vector2 starSystemScreenPosition = (Vector2)Gui.GetCamera().WorldToScreenPoint(starSystemNode.GalaxyPosition);
		// Screen y is flipped to count from the top and then made relative to this panel before
		// being applied to the last underline point.
		starSystemScreenPosition.y = Screen.height - starSystemScreenPosition.y;

		starSystemScreenPosition.x -= this.AgeTransform.X;
		starSystemScreenPosition.y -= this.AgeTransform.Y;

		this.Underline.SetPointPositionAt(this.Underline.PointCount - 1, starSystemScreenPosition);
	}
}
