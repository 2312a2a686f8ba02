/*
 * Shows a ship's lifeforce leeching from an IShipResourceTransferInfoProvider: its per-turn
 * capacity and, when positive, its current per-turn transfer. Both values use the same localized
 * format key, and the panel is arranged once both are set.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class PanelFeatureShipResourceTransferInfo : GuiPanelFeature
{
	public AgePrimitiveLabel LeechingCapacityValue;

	public AgeTransform LeechingValueGroup;

	public AgePrimitiveLabel LeechingValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IShipResourceTransferInfoProvider shipResourceTransferInfoProvider = this.target as IShipResourceTransferInfoProvider;
		if (shipResourceTransferInfoProvider == null)
		{
			base.FailAndHide("Target '{0}' is not a IShipResourceTransferInfoProvider.", new object[]
			{
				this.target
			});
			return;
		}
		float maximumLifeforceTransferPerTurn = shipResourceTransferInfoProvider.MaximumLifeforceTransferPerTurn;
		// A zero or negative capacity hides the panel, but the labels below are still filled
		// because there is no return.
		if (maximumLifeforceTransferPerTurn <= 0f)
		{
			base.AgeTransform.Visible = false;
		}
		this.LeechingCapacityValue.Text = Gui.Localize("%PanelFeatureLeechingFormat", new object[]
		{
			maximumLifeforceTransferPerTurn.ToString(0, false, true)
		});
		float lifeforceTransferPerTurn = shipResourceTransferInfoProvider.LifeforceTransferPerTurn;
		// The current-transfer group shows only for a positive value; zero hides it.
		if (lifeforceTransferPerTurn > 0f)
		{
			this.LeechingValueGroup.Visible = true;
			this.LeechingValue.Text = Gui.Localize("%PanelFeatureLeechingFormat", new object[]
			{
				lifeforceTransferPerTurn.ToString(0, false, true)
			});
		}
		else
		{
			this.LeechingValueGroup.Visible = false;
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
