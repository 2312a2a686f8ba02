/*
 * Fills the panel for an automated fleet. Bind checks that the target is a title, color and
 * garrison-info provider in that order, stopping at the first that fails. It then shows command
 * points, the first ship's size and role, movement and cargo, plus the destination when the fleet
 * belongs to the player's empire. If that empire's labour department has a delivery action for
 * this fleet that cannot deliver, the failure reasons appear in a status group. The panel
 * rearranges its children at the end so its size follows what is visible.
 */
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureGarrisonInfoAutomatedFleet : GuiPanelFeature
{
	public AgePrimitiveImage TitleBackground;
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel CommandValue;

	public AgePrimitiveLabel MovementLabel;

	public AgePrimitiveImage ShipRoleIcon;
	public AgePrimitiveLabel ShipRoleLabel;

	public AgePrimitiveImage ShipSizeIcon;
	public AgePrimitiveLabel ShipSizeLabel;

	public AgePrimitiveLabel AutomatedShipCargoLabel;

	public AgeTransform DestinationGroup;
	public AgePrimitiveLabel DestinationLabel;

	public AgeTransform FleetStatusGroup;
	public AgePrimitiveLabel FleetStatusLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);

		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}

		ITitleProvider titleProvider = this.target as ITitleProvider;
		if (titleProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ITitleProvider.", this.target);
			return;
		}
		this.TitleLabel.Text = titleProvider.Title;

		IColorProvider colorProvider = this.target as IColorProvider;
		if (colorProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IColorProvider.", this.target);
			return;
		}
		this.TitleLabel.TintColor = colorProvider.Color;
		this.TitleBackground.TintColor = colorProvider.Color;

		IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
		if (garrisonInfoProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
			return;
		}
		this.CommandValue.Text = garrisonInfoProvider.CommandPoints.ToString(0, false, false);

		Empire shipEmpire = null;
		var guiShips = garrisonInfoProvider.GetGuiShips();
		// Only the first ship sets the size and role fields and the owning empire. With no ships
		// these fields keep values from an earlier bind and shipEmpire stays null.
		foreach (GuiShip guiShip in guiShips)
		{
			this.ShipSizeIcon.Image = Gui.GetTexture(guiShip.Size, Gui.ImageSize.Small, null);
			this.ShipSizeLabel.Text = Gui.GetTitle(guiShip.Size);
			this.ShipRoleIcon.Image = Gui.GetTexture(guiShip.Role, Gui.ImageSize.Small, null);
			this.ShipRoleLabel.Text = Gui.GetTitle(guiShip.Role);
			shipEmpire = guiShip.Empire;
			break; // Only use the first Ship
		}

		this.MovementLabel.Text = string.Format("{0}/{1}", garrisonInfoProvider.MovementPoints.ToString(0, false, false), garrisonInfoProvider.MaximumMovementPoints.ToString(0, false, false));
		this.AutomatedShipCargoLabel.Text = garrisonInfoProvider.AutomatedFleetCargo;

		// The destination is compared against the first ship's empire, so it is shown only for
		// fleets owned by the player's empire.
		if (Gui.PlayerEmpire == shipEmpire)
		{
			this.DestinationGroup.Visible = true;
			this.DestinationLabel.Text = garrisonInfoProvider.Destination;
		}
		else
		{
			this.DestinationGroup.Visible = false;
		}

		// Hidden by default. It is shown only when a delivery action exists and CanDeliver returns
		// false, in which case the reasons CanDeliver put into failureInfos are formatted into the
		// label.
		this.FleetStatusGroup.Visible = false;
		if (shipEmpire != null)
		{
			DepartmentOfLabour departmentOfLabour = shipEmpire.GetAgency<DepartmentOfLabour>();
			Game.AssertNotNull(departmentOfLabour);

			AutomatedDeliveryFleetAction automatedDeliveryFleetAction = departmentOfLabour.GetEntityActionByEntityAndType<AutomatedDeliveryFleetAction>(garrisonInfoProvider.GUID);
			if (automatedDeliveryFleetAction != null)
			{
				if (!automatedDeliveryFleetAction.CanDeliver(true, this.failureInfos))
				{
					this.FleetStatusGroup.Visible = true;
					this.FleetStatusLabel.Text = Gui.FormatFailureInfos(this.failureInfos);
					this.FleetStatusGroup.ArrangeChildren();
				}
				// The shared list is emptied after every check so reasons from this fleet never
				// carry into the next bind.
				this.failureInfos.Clear();
			}
		}

		//Force the new size of this panel
		this.AgeTransform.ArrangeChildren();
	}

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
