/*
 * Diplomatic term line for notifications. After the base binding, it lays out the name group by
 * the term's application method and shows the amount only for quantified terms. The name label
 * shows the plain term title. Consequences add faction-pact, star-system exchange and alliance
 * entries, and alliance entries appear only when the player's empire receives the term.
 */
using UnityEngine;

public class NotificationTermLine : TermLine
{
	public AgeTransform NameGroup;

	public AgeTransform ConsequencesIcon;

	public AgePrimitiveLabel QuantityLabel;

	public override void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
	{
		base.Bind(client, guiDiplomaticTerm, showAIPreview);
		// Symmetrical terms use a container-and-container layout; every other application method
		// uses container-and-item.
		if (GuiTerm.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
		{
			NameGroup.Arrangement = AgeTableArrangement.ContainerAndContainer;
		}
		else
		{
			NameGroup.Arrangement = AgeTableArrangement.ContainerAndItem;
		}
		RefreshConsequences();
		if (GuiTerm.IsQuantified)
		{
			QuantityLabel.AgeTransform.Visible = true;
			QuantityLabel.Text = GuiTerm.Amount.ToString();
		}
		else
		{
			QuantityLabel.AgeTransform.Visible = false;
		}
	}

	protected override void RefreshNameLabel()
	{
		NameLabel.Text = GuiTerm.Title;
	}

	protected override void BuildGuiDiplomaticConsequences()
	{
		base.BuildGuiDiplomaticConsequences();
		BuildFactionPactConsequences();
		BuildStarSystemExchangeConsequences();
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm != null)
		{
			// Join-alliance terms use their own description key and every other diplomatic term
			// uses the propose-alliance key; in both cases the proposing empire is passed on.
			string descriptionKey = ((!(guiDiplomaticTerm.Term is DiplomaticTermAlliance_JoinAlliance)) ? "%NotificationDiplomaticRelationChangeProposeAllianceConsequencesDescription" : "%NotificationDiplomaticRelationChangeJoinAllianceConsequencesDescription");
			BuildAllianceConsequences(guiDiplomaticTerm.Term.EmpireWhichProposes, descriptionKey);
		}
	}

	protected override void BuildAllianceConsequences(Empire empire, string descriptionKey)
	{
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		// Empires are compared by index. For terms that are not GuiDiplomaticTerm, or when the
		// player does not receive the term, no alliance consequences are added.
		if (guiDiplomaticTerm != null && guiDiplomaticTerm.Term.EmpireWhichReceives.Index == Gui.PlayerEmpire.Index)
		{
			base.BuildAllianceConsequences(empire, descriptionKey);
		}
	}
}
