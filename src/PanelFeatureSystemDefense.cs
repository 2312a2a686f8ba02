/*
 * Shows a colonized star system's defense from an ISystemDefenseProvider. The regular and citadel
 * stocks and maxima are combined into one ratio, shown together with the provider's formatted
 * troops. The panel hides when there is no colonized system, and otherwise fits its content with
 * minimumHeight as a floor.
 */
using System;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureSystemDefense : GuiPanelFeature
{
	public AgePrimitiveLabel Value;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ISystemDefenseProvider systemDefenseProvider = this.target as ISystemDefenseProvider;
		if (systemDefenseProvider == null)
		{
			base.FailAndHide("Target '{0}' is not a GuiStarSystem.", new object[]
			{
				this.target
			});
			return;
		}
		if (systemDefenseProvider.ColonizedStarSystem == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Stocks 30 and 20 over maxima 80 and 20 give 50 / 100 = 0.5. A combined maximum of 0
		// yields 0 rather than dividing by zero.
		float defenseStock = systemDefenseProvider.DefenseStock + systemDefenseProvider.CitadelDefenseStock;
		float defenseMax = systemDefenseProvider.DefenseMax + systemDefenseProvider.CitadelDefenseMax;
		float defenseRatio = (defenseMax > 0f) ? (defenseStock / defenseMax) : 0f;
		this.Value.Text = string.Format("{0} ({1})", defenseRatio.ToString(0, true, false), systemDefenseProvider.FormatTroops());
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Math.Max(base.AgeTransform.Height, this.minimumHeight);
	}
}
