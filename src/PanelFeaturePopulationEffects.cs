/*
 * Adds two things to the effects panel: a boost duration label and a separate section of active
 * quest effects. After the base bind, the label shows the remaining boost turns only for a boosted
 * IBoostStatusProvider target. Quest effects load only for an IActiveQuestEffectsProvider target
 * whose filtered effects are non-empty. Otherwise the separator and title hide and the quest
 * mapper is unloaded. LabelParent is rearranged last.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeaturePopulationEffects : PanelFeatureEffects
{
	public AgePrimitiveLabel Label;

	public AgeTransform LabelParent;

	public AgeTransform QuestEffectsSeparator;

	public AgeTransform QuestEffectsTitle;

	public GuiEffectMapper QuestEffectsMapper;

	public override void Bind(string content, object target, object context)
	{
		// The base bind runs before this override's own null check on the target.
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IBoostStatusProvider boostStatusProvider = target as IBoostStatusProvider;
		if (boostStatusProvider != null && boostStatusProvider.IsBoosted)
		{
			Label.Visible = true;
			Label.Text = Gui.Localize("%PanelFeaturePopulationEffectsDuration", boostStatusProvider.RemainingTurns);
		}
		else
		{
			Label.Visible = false;
			// The text is cleared as well as hidden, so an earlier boost duration is not kept.
			Label.Text = string.Empty;
		}
		IActiveQuestEffectsProvider activeQuestEffectsProvider = target as IActiveQuestEffectsProvider;
		if (activeQuestEffectsProvider != null)
		{
			List<EffectDescription> effectDescriptions = activeQuestEffectsProvider.GetEffectDescriptions();
			// The effects pass through this panel's property filter before the count check. A null
			// list skips loading.
			PropertyFilteringHelpers.FilterOutEffectDescriptions(this, effectDescriptions);
			if (effectDescriptions != null && effectDescriptions.Count > 0)
			{
				QuestEffectsSeparator.Visible = true;
				QuestEffectsTitle.Visible = true;
				QuestEffectsMapper.LoadEffects(effectDescriptions, true, false, OrderByValue);
			}
			else
			{
				QuestEffectsSeparator.Visible = false;
				QuestEffectsTitle.Visible = false;
				QuestEffectsMapper.UnloadEffects();
			}
		}
		else
		{
			// Targets without quest effects also unload the mapper, so quest rows from an earlier
			// bind are not left showing.
			QuestEffectsSeparator.Visible = false;
			QuestEffectsTitle.Visible = false;
			QuestEffectsMapper.UnloadEffects();
		}
		LabelParent.ArrangeChildren(false);
	}
}
