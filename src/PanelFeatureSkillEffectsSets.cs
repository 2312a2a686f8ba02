/*
 * Extends the effects-set panel with a level label for an ISkillLevelProvider target. It shows the
 * provider's level plus AdditionalLevels, tinted with PendingColor while a pending level is being
 * previewed.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureSkillEffectsSets : PanelFeatureEffectsSets
{
	public AgePrimitiveLabel LevelLabel;

	public Color PendingColor = Color.cyan;

	public int AdditionalLevels;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ISkillLevelProvider skillLevelProvider = target as ISkillLevelProvider;
		if (skillLevelProvider == null)
		{
			base.FailAndHide("Target '{0}' is not a ISkillLevelProvider.", new object[]
			{
				this.target
			});
			return;
		}
		// For level 3 with AdditionalLevels 1, the label reads 4.
		int displayedLevel = skillLevelProvider.Level + this.AdditionalLevels;
		// The pending tint applies only when exactly one extra level is shown and the provider has
		// pending levels; every other case resets to white.
		bool isPendingPreview = this.AdditionalLevels == 1 && skillLevelProvider.HasPendingLevels;
		if (isPendingPreview)
		{
			this.LevelLabel.TintColor = this.PendingColor;
		}
		else
		{
			this.LevelLabel.TintColor = Color.white;
		}
		this.LevelLabel.Text = displayedLevel.ToString();
	}
}
