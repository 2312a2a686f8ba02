/*
 * Shows one ingredient as an icon with its stock count and a tooltip, and forwards clicks to a
 * client object. Bind fills every widget from the GuiIngredient for the player empire, OnClickCb
 * sends the item back to the client by message, and Unbind drops the references and the tooltip
 * data.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class IngredientItem : GuiBehaviour
{
        public AgePrimitiveImage IconImage;
        public AgePrimitiveLabel StockLabel;
        public AgeControlButton Button;
        public AgeTooltip Tooltip;

        private GameObject client;

        public GuiIngredient GuiIngredient { get; private set; }

        public void Bind(GuiIngredient guiIngredient, DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject location, GameObject client = null)
        {
                this.GuiIngredient = guiIngredient;
                this.client = client;

                this.IconImage.Image = this.GuiIngredient.GetImage(Gui.PlayerEmpire, Gui.ImageSize.Small);
                this.IconImage.TintColor = this.GuiIngredient.GetColor(Gui.PlayerEmpire);
                // The stock for this location is cut toward zero before display, so 12.7 shows as
                // 12 and -3.5 shows as -3.
                this.StockLabel.Text = this.GuiIngredient.GetStockValue(departmentOfTheTreasury, location).FloorTowardZero().ToString();

                this.Tooltip.Target = this.GuiIngredient.GetAdaptedGuiIngredient(Gui.PlayerEmpire);
                this.Tooltip.Context = location;

                this.AgeTransform.Alpha = this.GuiIngredient.Exists(Gui.PlayerEmpire) ? 1f : 0f;
                // Clicks stay off without a client, since OnClickCb would have nowhere to send
                // them.
                this.Button.Enable = this.client != null && this.GuiIngredient.IsKnown(Gui.PlayerEmpire);
        }

        public void Unbind()
        {
                this.client = null;
                this.GuiIngredient = null;

                this.Tooltip.ReleaseData();
        }

        private void OnClickCb(GameObject obj = null)
        {
                if (this.client != null)
                {
                        this.client.SendMessage("OnClickIngredientItem", this);
                }
        }
}
