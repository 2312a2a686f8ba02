using Cyrotor.Unity.Gui;

// The game's gauge item of one hero unlock on the hero unlock side panel.
public class HeroUnlockGaugeItem : GuiBehaviour
{
	public AgeTransform Separator;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel PointsLabel;

	public HeroUnlockGauge Gauge { get; private set; }

	public void Bind(HeroUnlockGauge gauge)
	{
		this.Gauge = gauge;
	}

	public void Unbind()
	{
		this.Gauge = null;
	}

	// The gauge's hero class, and its points against the threshold of the panel's department.
	public void Refresh()
	{
		this.NameLabel.Text = Gui.GetTitle(this.Gauge.ResourceName);
		this.PointsLabel.Text = this.Gauge.Points + "/" + base.GetComponentInParent<HeroUnlockSidePanel>().DepartmentOfEducation.GetHeroUnlockGaugeThreshold();
	}
}
