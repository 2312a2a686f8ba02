/*
 * Draws one ingredient slot in one of two states. A filled slot shows the ingredient's cost in the
 * main resource and its effect icon, and an empty slot shows a description tooltip. Bind picks the
 * state from whether a GuiIngredient is given and prices the ingredient with the slot index in
 * scope. A click on a filled slot reaches OnClickCb, which messages the client with this slot.
 * Unbind clears the label, the icon and the tooltip data.
 */
using UnityEngine;
using Cyrotor;
using System.Collections.Generic;
using Cyrotor.Extensions;


public class IngredientSlot : GuiBehaviour {
        public AgeTooltip Tooltip;
        public AgeTransform FilledGroup;
        public AgePrimitiveLabel IngredientAmountLabel;
        public AgePrimitiveImage EffectIcon;
        public AgeTransform EmptyGroup;
        public AgeControlButton Button;

        private static readonly StaticString SlotIndexVariableName = new StaticString("SlotIndex");
        
        public GuiIngredient GuiIngredient { get; private set; }
        public GameObject Client { get; private set; }

        /// <summary>
        /// This single-entry variable array is reused on every Bind. Entry 0 is overwritten with
        /// the SlotIndex pair before pricing, so the cost evaluation sees which slot is being
        /// priced.
        /// </summary>
        KeyValuePair<StaticString, object>[] interpreterVariables = new KeyValuePair<StaticString, object>[1];

        public void Bind(Empire empire, GuiIngredient guiIngredient, int slotIndex, GameObject client) {
                this.GuiIngredient = guiIngredient;

                this.Client = client;
                // With no ingredient the button is disabled, and the empty branch below never
                // wires a click handler.
                this.Button.Enable = this.Client != null && this.GuiIngredient != null;

                interpreterVariables[0] = new KeyValuePair<StaticString, object>(SlotIndexVariableName, slotIndex);
                
                // Check if slot is filled with an ingredient
                if (this.GuiIngredient != null) {
                        this.FilledGroup.Visible = true;
                        this.EmptyGroup.Visible = false;
                        
                        float costValue = guiIngredient.CostInMainResource(empire, interpreterVariables);
                        string costString = costValue.ToString(0, false, false) + Gui.GetSymbolString(this.GuiIngredient.GuiResource.Name, true);
                        this.IngredientAmountLabel.Text = costString;

                        // check if the empire has the required assets on it's balance if the ingredient were deposited
                        var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
                        // The cost is passed as a negative amount and by reference, so the call
                        // may change costAmount. Only its true or false result is used, to colour
                        // the label as affordable or not.
                        var costAmount = -1 * costValue;
                        if (!departmentOfTheTreasury.IsTransferOfResourcePossible(empire, guiIngredient.ResourceName, ref costAmount))
                        {
                                IngredientAmountLabel.TintColor = Gui.GetColor("UnaffordableCost");
                        }
                        else
                        {
                                IngredientAmountLabel.TintColor = Gui.GetColor("ColorLabelVariable");
                        }

                        Cyrotor.Unity.Gui.ExtendedGuiElement effect = Gui.GetExtendedGuiElement(this.GuiIngredient.GuiResource.TargetEffect);
                        this.EffectIcon.Image = Gui.GetTexture(effect, Gui.ImageSize.Small);
                        this.EffectIcon.TintColor = effect.Color;

                        this.Tooltip.Anchor = null;
                        this.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopLeft;
                        this.Tooltip.Class = guiIngredient.TooltipClass;
                        this.Tooltip.Target = guiIngredient.GetAdaptedGuiIngredient(empire);
                        this.Tooltip.Context = empire;

                        // The handler is wired by method name to this object only when the button
                        // is enabled, which needs a client to be given.
                        if (Button.Enable)
                        {
                                Button.OnActivateMethod = "OnClickCb";
                                Button.OnActivateObject = gameObject;
                        }
                }
                else { // slot is empty
                        this.EmptyGroup.Visible = true;
                        this.FilledGroup.Visible = false;

                        // Empty slots anchor the tooltip to the slot itself at top centre and
                        // clear the class. Filled slots instead drop the anchor and use the
                        // ingredient's tooltip class.
                        this.Tooltip.Anchor = this.AgeTransform;
                        this.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopCenter;
                        this.Tooltip.Class = string.Empty;
                        this.Tooltip.Content = "%EconomyEmptyIngredientDescription";
                }
        }

        public void Unbind() {
                this.GuiIngredient = null;
                this.IngredientAmountLabel.Text = string.Empty;
                this.EffectIcon.Image = Gui.GetTransparentTexture();

                this.Tooltip.ReleaseData();
        }

        private void OnClickCb(GameObject obj = null) {
                if (this.Client != null) {
                        this.Client.SendMessage("OnClickIngredientSlot", this);
                        AgeManager.Instance.OverrolledTransform = null;
                }
        }
}
