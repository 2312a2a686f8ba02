using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Shows a ship design; an editable one can be changed from here, otherwise it is read only.
/// Without a design it makes a new one. Validating posts the design's creation (a new revision of
/// the shown design's model), deleting posts its deletion.
/// </summary>
public class ShipDesignModalWindow : GuiModalWindow
{
	public static readonly StaticString ReadOnlyLocalization = "%ShipDesignReadOnly";

	public GuiShipDesign GuiShipDesign { get; private set; }

	public bool CanBeEdited { get; private set; }

	public ShipDesignEditionPanel ShipDesignEditionPanel { get; set; }

	public void Bind(GuiShipDesign guiShipDesign, bool canBeEdited)
	{
		this.GuiShipDesign = guiShipDesign;
		this.CanBeEdited = canBeEdited;
		if (this.ShipDesignEditionPanel == null)
		{
			this.ShipDesignEditionPanel = this.gameObject.AddComponent<ShipDesignEditionPanel>();
		}
		this.ShipDesignEditionPanel.Bind((guiShipDesign != null) ? guiShipDesign.ShipDesign : null);
		this.Dirty = true;
	}

	public void OnValidateCB(GameObject obj = null)
	{
		ShipDesignEditionPanel panel = this.ShipDesignEditionPanel;
		if (!this.CanBeEdited || panel == null || panel.Hull == null || panel.Role == null)
		{
			return;
		}
		ShipDesign shipDesign = (this.GuiShipDesign != null) ? this.GuiShipDesign.ShipDesign : null;
		PlayerController playerController = Gui.GetActivePlayerController();
		OrderCreateShipDesign order = new OrderCreateShipDesign(playerController.Empire.Index, panel.Hull.Name, panel.Role.Name, panel.GetModuleNames(), (shipDesign != null) ? shipDesign.Model : ShipDesign.ModelInvalid);
		order.UserName = panel.UserName;
		order.DefaultName = (shipDesign != null) ? shipDesign.DefaultName : (string)panel.Hull.Name;
		order.IncrementDisplayedRevision = shipDesign != null;
		playerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
	}

	public void OnDeleteCB(GameObject obj = null)
	{
		if (!this.CanBeEdited || this.GuiShipDesign == null || this.GuiShipDesign.ShipDesign == null)
		{
			return;
		}
		PlayerController playerController = Gui.GetActivePlayerController();
		OrderDeleteShipDesign order = new OrderDeleteShipDesign(playerController.Empire.Index, this.GuiShipDesign.ShipDesign.GUID);
		playerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
	}

	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			this.Hide(false);
		}
	}
}
