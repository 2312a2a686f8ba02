/*
 * Shows the omniscience bonus an empire would get from a technology it has not yet researched.
 * Bind checks that the target is a GuiTechnology2 and the context an Empire with a
 * DepartmentOfScience, and fails and hides otherwise. It hides the panel for researched
 * technologies or empires without omniscience. Otherwise it either shows a disabled or no-bonus
 * text with effects unloaded, or parses the omniscience descriptor into effect rows for
 * EffectMapper. Each visible path ends by rearranging the panel's children.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureOmniscience : GuiPanelFeature
{
	public AgePrimitiveLabel DescriptionLabel;

	public GuiEffectMapper EffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			FailAndHide("Context is null.");
			return;
		}
		GuiTechnology2 guiTechnology = target as GuiTechnology2;
		if (guiTechnology == null)
		{
			FailAndHide("Target '{0}' is not a GuiTechnology.", target);
			return;
		}
		Empire empire = context as Empire;
		if (empire == null)
		{
			FailAndHide("Context '{0}' is not an Empire", context);
			return;
		}
		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		if (agency == null)
		{
			FailAndHide("Context '{0}' doesn't contain any DepartmentOfScience.", context);
			return;
		}
		// A researched technology has no bonus left to show, so the whole panel is hidden rather
		// than emptied.
		if (agency.GetTechnologyState(guiTechnology.TechnologyDefinition) == ScienceConstructibleElement.State.Researched)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (!agency.HasOmniscience)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Tagged technologies get a fixed text, and the mapper is emptied so no effect rows appear
		// for this technology.
		if (guiTechnology.TechnologyDefinition.Tags.Contains(ConstructibleTags.TagNoOmniscience))
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusDisabledDescription");
			EffectMapper.UnloadEffects();
			base.AgeTransform.ArrangeChildren(false);
			return;
		}
		// This count is shown against the number of major empires, for example 2 of 6.
		int numberOfEmpiresHavingUnlockedIt = guiTechnology.NumberOfEmpiresHavingUnlockedIt;
		SimulationDescriptor omniscienceDescriptor = agency.GetOmniscienceDescriptor(guiTechnology.TechnologyDefinition);
		if (omniscienceDescriptor == null)
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusNoneDescription", numberOfEmpiresHavingUnlockedIt, Gui.Game.MajorEmpiresCount);
			EffectMapper.UnloadEffects();
			base.AgeTransform.ArrangeChildren(false);
			return;
		}
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// Parses the descriptor under class "ClassEmpire" and fills the list created just above,
		// which is passed by ref.
		simulationEffectParser.ParseSimulationDescriptor(omniscienceDescriptor, ref effectDescriptions, "ClassEmpire", null, false, null, true, false, 0, 1f);
		EffectMapper.LoadEffects(effectDescriptions, true, false, true);
		// Zero empires having unlocked it gives the monopoly text with no counts. Any other count
		// fills the two slots of the general text, for example 3 and 6.
		if (numberOfEmpiresHavingUnlockedIt == 0)
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusMonopolyDescription");
		}
		else
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureOmniscienceBonusDescription", numberOfEmpiresHavingUnlockedIt, Gui.Game.MajorEmpiresCount);
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
