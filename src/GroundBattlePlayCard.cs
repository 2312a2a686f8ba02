/*
 * A slider card for a ground battle strategy: after the base binding, strategy data sets the play
 * name and enables the card only when the strategy has no failure infos. Other data leaves both
 * values untouched.
 */
using UnityEngine;

public class GroundBattlePlayCard : AccordionSliderCard
{
	public string PlayName
	{
		get;
		private set;
	}

	public bool IsEnabled
	{
		get;
		private set;
	}

	public override void Bind(IAccordionSliderCardData data, int index, int cardCount, GameObject clientWindow)
	{
		base.Bind(data, index, cardCount, clientWindow);
		GuiGroundBattleStrategy guiGroundBattleStrategy = data as GuiGroundBattleStrategy;
		if (guiGroundBattleStrategy != null)
		{
			this.PlayName = guiGroundBattleStrategy.StrategyName;
			this.IsEnabled = (guiGroundBattleStrategy.FailureInfos.Count == 0);
			base.AgeTransform.Enable = this.IsEnabled;
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		this.PlayName = string.Empty;
	}
}
