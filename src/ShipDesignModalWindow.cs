/*
 * Binds a ship design and an edit flag, then hands the design to an edition panel, adding one to
 * this game object when none is assigned. On showing, it fills the name field and enables the
 * buttons from the edit flag. Validating and deleting post orders through the active player
 * controller. The window hides only when that order comes back processed.
 */
using System;
using System.Collections;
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

	public AgeControlTextField NameTextField;

	public AgeControlButton ValidateButton;

	public AgeControlButton DeleteButton;

	// Its slot, module and cost items show the design being edited.
	public ShipDesignEditionPanel ShipDesignEditionPanel;

	public GuiShipDesign GuiShipDesign { get; private set; }

	public bool CanBeEdited { get; private set; }

	public void Bind(GuiShipDesign guiShipDesign, bool canBeEdited)
	{
		this.GuiShipDesign = guiShipDesign;
		this.CanBeEdited = canBeEdited;
		// Bind can run with no panel wired in; the panel is then created here, so OnBeginShow and
		// OnValidateCB find one afterwards.
		if (this.ShipDesignEditionPanel == null)
		{
			this.ShipDesignEditionPanel = this.gameObject.AddComponent<ShipDesignEditionPanel>();
		}
		this.ShipDesignEditionPanel.Bind((guiShipDesign != null) ? guiShipDesign.ShipDesign : null);
		this.Dirty = true;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The callbacks are looked up by name on this game object, so these strings must match the
		// method names below.
		this.NameTextField.OnValidateObject = base.gameObject;
		this.NameTextField.OnValidateMethod = "OnNameValidateCB";
		this.ValidateButton.OnActivateObject = base.gameObject;
		this.ValidateButton.OnActivateMethod = "OnValidateCB";
		this.DeleteButton.OnActivateObject = base.gameObject;
		this.DeleteButton.OnActivateMethod = "OnDeleteCB";
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// A name the user already entered wins over the design's title, and a new design with no
		// name starts from an empty field.
		this.NameTextField.ReplaceInputText(this.ShipDesignEditionPanel.UserName ?? ((this.GuiShipDesign != null) ? this.GuiShipDesign.Title : string.Empty));
		this.ValidateButton.AgeTransform.Enable = this.CanBeEdited;
		// Deleting needs an existing design, so with no design bound the button stays disabled
		// even when editing is allowed.
		this.DeleteButton.AgeTransform.Enable = this.CanBeEdited && this.GuiShipDesign != null;
		this.ShipDesignEditionPanel.Show(instant);
	}

	protected override void OnEndHide()
	{
		this.ShipDesignEditionPanel.Hide(false);
		base.OnEndHide();
	}

	private void OnNameValidateCB(GameObject obj = null)
	{
		this.ShipDesignEditionPanel.UserName = this.NameTextField.Label.Text;
	}

	public void OnValidateCB(GameObject obj = null)
	{
		ShipDesignEditionPanel panel = this.ShipDesignEditionPanel;
		// A design needs both a hull and a role before an order can be built; otherwise the click
		// does nothing.
		if (!this.CanBeEdited || panel == null || panel.Hull == null || panel.Role == null)
		{
			return;
		}
		// Copies the field text into the panel first, so a name typed but never validated in the
		// field is still sent.
		this.OnNameValidateCB();
		ShipDesign shipDesign = (this.GuiShipDesign != null) ? this.GuiShipDesign.ShipDesign : null;
		PlayerController playerController = Gui.GetActivePlayerController();
		// An existing design passes its model so the order makes a new revision of it; a new
		// design passes ShipDesign.ModelInvalid.
		OrderCreateShipDesign order = new OrderCreateShipDesign(playerController.Empire.Index, panel.Hull.Name, panel.Role.Name, panel.GetModuleNames(), (shipDesign != null) ? shipDesign.Model : ShipDesign.ModelInvalid);
		order.UserName = panel.UserName;
		// A new design takes its hull's name as its default name.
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
		// On any other result the window stays open with the edits in place.
		if (e.Result == PostOrderResponse.Processed)
		{
			this.Hide(false);
		}
	}
}
