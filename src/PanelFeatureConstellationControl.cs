/*
 * Fills a constellation tooltip section with owner, discoverer and ownership-control lines. When
 * the constellation has a status with colony bonus descriptors, it also shows the bonus effects,
 * colored by whether the constellation has an owner. Each line comes from a private helper that
 * either prefixes a localized title or picks a localized description. After layout the row is
 * fitted to its last visible child and the tooltip window is flagged dirty.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureConstellationControl : GuiPanelFeature
{
	public AgeTransform CosntellationControlGroup;

	public AgePrimitiveLabel OwnerLabel;

	public AgePrimitiveLabel DiscovererLabel;

	public AgePrimitiveLabel OwnershipControlLabel;

	public AgePrimitiveLabel ConstellationBonusLabel;

	public GuiEffectMapper ConstellationEffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		GuiConstellation guiConstellation = this.target as GuiConstellation;
		if (guiConstellation == null)
		{
			FailAndHide("Target '{0}' is not a GuiConstellation.", this.target);
			return;
		}
		OwnerLabel.Text = OwnerString(guiConstellation);
		DiscovererLabel.Text = DiscovererString(guiConstellation);
		OwnershipControlLabel.Text = OwnershipControlString(guiConstellation);
		ConstellationBonusLabel.Text = Gui.Localize(GuiConstellation.PanelFeatureConstellationBonusTitle);
		// With no status, the bonus label and effect mapper keep whatever visibility a previous
		// bind left them in.
		if (guiConstellation.ConstellationStatus != null)
		{
			SimulationDescriptor[] colonyBonusSimulationDescriptors = guiConstellation.ConstellationStatus.ColonyBonusSimulationDescriptors;
			// An empty descriptor array hides both the bonus title and its effect lines.
			if (colonyBonusSimulationDescriptors.Length > 0)
			{
				ConstellationBonusLabel.Visible = true;
				ConstellationEffectMapper.AgeTransform.Visible = true;
				ConstellationEffectMapper.LoadEffects(guiConstellation.ConstellationStatus.GetEffectsDescription());
				if (guiConstellation.ConstellationStatus.HasOwner())
				{
					// Owned constellations use the variable label color; unowned ones use the
					// non-interactive text color.
					guiConstellation.ChangeEffectsLinesColor(ConstellationEffectMapper.AgeTransform, guiConstellation.ColorLabelVariable);
				}
				else
				{
					guiConstellation.ChangeEffectsLinesColor(ConstellationEffectMapper.AgeTransform, guiConstellation.ColorNonInteractiveText);
				}
			}
			else
			{
				ConstellationBonusLabel.Visible = false;
				ConstellationEffectMapper.AgeTransform.Visible = false;
			}
		}
		CosntellationControlGroup.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		Gui.GuiService.GetWindow<GuiTooltipWindow>().Dirty = true;
	}

	private string OwnerString(GuiConstellation guiConstellation)
	{
		string ownerTitle = Gui.Localize(GuiConstellation.PanelFeatureConstellationOwnerTitle);
		string ownerText = guiConstellation.Owner();
		// Produces the localized title and the owner text joined by one space; DiscovererString
		// below follows the same pattern.
		return string.Format("{0} {1}", ownerTitle, ownerText);
	}

	private string DiscovererString(GuiConstellation guiConstellation)
	{
		string discovererTitle = Gui.Localize(GuiConstellation.PanelFeatureConstellationDiscovererTitle);
		string discovererText = guiConstellation.Discoverer();
		return string.Format("{0} {1}", discovererTitle, discovererText);
	}

	private string OwnershipControlString(GuiConstellation guiConstellation)
	{
		// Cases are checked in order. Player ownership shows the current system count. Ghost
		// systems show a text without numbers. Otherwise the text shows both current and required
		// system counts.
		if (guiConstellation.ConstellationStatus != null && guiConstellation.ConstellationStatus.IsOwnedBy(Gui.PlayerEmpire))
		{
			return Gui.Localize(GuiConstellation.PanelFeatureConstellationOwnershipDescription, guiConstellation.GetCurrentSystemNumber());
		}
		if (Gui.PlayerEmpire.HasGhostSystems)
		{
			return Gui.Localize(GuiConstellation.PanelFeatureConstellationOwnershipGhostFactionDescription);
		}
		return Gui.Localize(GuiConstellation.PanelFeatureConstellationNoOwnershipDescription, guiConstellation.GetCurrentSystemNumber(), guiConstellation.GetRequiredSystemNumber());
	}
}
