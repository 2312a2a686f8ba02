/// <summary>
/// Shows a target's population count as seen by the player empire, under a title chosen by the
/// provider's PopulationCountContext. A negative count hides the panel and leaves the labels
/// untouched.
/// </summary>
public class PanelFeaturePopulation : GuiPanelFeature
{
	public AgePrimitiveLabel Label;

	public AgePrimitiveLabel PopulationCount;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPopulationCountProvider populationCountProvider = this.target as IPopulationCountProvider;
		if (populationCountProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPopulationCountProvider.", this.target);
			return;
		}
		int visiblePopulationCount = populationCountProvider.GetVisiblePopulationCount(Gui.PlayerEmpire);
		// Any negative count hides the panel, while zero is still shown as "0".
		if (visiblePopulationCount < 0)
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			// The key is built from the context. For example, a context "System" gives
			// "%PanelFeaturePopulationCountSystemTitle".
			Label.Text = Gui.Localize("%PanelFeaturePopulationCount" + populationCountProvider.PopulationCountContext + "Title");
			PopulationCount.Text = visiblePopulationCount.ToString();
		}
	}
}
