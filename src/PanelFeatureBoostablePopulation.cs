/*
 * Lists the symbols of the player's populations that the target's luxury booster can boost. The
 * row hides when there is no booster name or populations management service, when the luxury state
 * is below 1, or when no population qualifies.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureBoostablePopulation : GuiPanelFeature
{
	public AgePrimitiveLabel PopulationListLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IBoosterProvider boosterProvider = target as IBoosterProvider;
		if (boosterProvider == null || StaticString.IsNullOrEmpty(boosterProvider.BoosterName))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		IPopulationsManagementService service = Services.GetService<IPopulationsManagementService>();
		if (service == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		PopulationListLabel.Text = string.Empty;
		// The player empire must be a MajorEmpire here, since the cast result is dereferenced
		// directly.
		MajorEmpire majorEmpire = Gui.PlayerEmpire as MajorEmpire;
		DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		if ((int)majorEmpire.GetLuxuryState(boosterProvider.BoosterName) < 1)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		var boostedAffinities = service.FindPopulationFromLuxury(boosterProvider.BoosterName);
		foreach (StaticString affinity in boostedAffinities)
		{
			Population populationByAffinity = agency.GetPopulationByAffinity(affinity);
			if (populationByAffinity != null && populationByAffinity.CanBeBoosted)
			{
				GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(affinity);
				// Each qualifying symbol is appended after a space, so the text starts with a
				// space once anything is added.
				PopulationListLabel.Text = PopulationListLabel.Text + " " + guiPopulationDefinition.SymbolString;
			}
		}
		base.AgeTransform.Visible = !string.IsNullOrEmpty(PopulationListLabel.Text);
	}
}
