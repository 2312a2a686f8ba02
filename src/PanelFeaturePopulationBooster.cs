/*
 * Shows the luxury that boosts the population matching a target's affinity. It appears as a symbol
 * once the player empire knows that luxury, and as "?" before that. The panel hides when the
 * target has no IBoostablePopulationProvider, when the populations service is absent, when the
 * player's population of that affinity is missing or cannot be boosted, or when no luxury is
 * defined for it.
 */
using Cyrotor;

public class PanelFeaturePopulationBooster : GuiPanelFeature
{
	public AgePrimitiveLabel LuxuryLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IBoostablePopulationProvider boostablePopulationProvider = target as IBoostablePopulationProvider;
		if (boostablePopulationProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		IPopulationsManagementService service = Cyrotor.Unity.Framework.Services.GetService<IPopulationsManagementService>();
		if (service == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// The cast result is used directly, so the player empire must be a MajorEmpire here.
		MajorEmpire majorEmpire = Gui.PlayerEmpire as MajorEmpire;
		DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(agency);
		Population populationByAffinity = agency.GetPopulationByAffinity(boostablePopulationProvider.AffinityName);
		// A missing population and a population that cannot be boosted both hide the panel the
		// same way.
		if (populationByAffinity == null || !populationByAffinity.CanBeBoosted)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		StaticString populationLuxury = service.GetPopulationLuxury(populationByAffinity.Affinity);
		if (StaticString.IsNullOrEmpty(populationLuxury))
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			// States at or above Known reveal the luxury symbol. Lower states show "?".
			LuxuryLabel.Text = ((majorEmpire.GetLuxuryState(populationLuxury) >= LuxuryState.Known) ? Gui.GetSymbolString(populationLuxury, true) : "?");
		}
	}
}
