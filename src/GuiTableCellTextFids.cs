/*
 * Shows one star system property as a number floored toward zero, tinted by the key's color, with
 * a simulation-property tooltip. The column property yields the property key as a string. Bind
 * stores the row as a GuiColonizedStarSystem, whose setter moves the Refreshed subscription onto
 * the new system, and rebinds the tooltip property to that key. Refresh reads the value from the
 * system, stores it as the sort comparable and fills the label and tooltip. The Refreshed callback
 * reruns Refresh only while the cell is shown.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;

public class GuiTableCellTextFids : GuiTableCellText
{
    #region Fields

    private GuiSimulationProperty guiSimulationProperty;
    private GuiColonizedStarSystem privateGuiColonizedStarSystem;

    #endregion

    #region Properties

    public GuiColonizedStarSystem GuiColonizedStarSystem
    {
        get { return privateGuiColonizedStarSystem; }
        private set
        {
            if (privateGuiColonizedStarSystem != null)
            {
                privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            }

            privateGuiColonizedStarSystem = value;
            if (privateGuiColonizedStarSystem != null)
            {
                privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
            }
        }
    }
    #endregion

    #region IGuiPanelHelper implementation

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        base.Bind(columnInfo, data, false);

        // Without a column property no system is stored, so Refresh skips its work.
        if (this.property != null)
        {
            this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;

            string statKey = this.property.GetValue(data, null) as string;
            this.guiSimulationProperty.Bind(statKey);
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (GuiColonizedStarSystem != null)
        {
            string key = this.property.GetValue(this.data, null) as string;
            float value = this.GuiColonizedStarSystem.ColonizedStarSystem.GetPropertyValue(key);

            // The unrounded value is the sort key, while the label floors toward zero, so 12.8
            // shows as 12 and -3.7 as -3.
            this.Comparable = value;
            this.Label.Text = value.FloorTowardZero().ToString(this.ColumnInfo.DigitsNumber, false, false);
            this.Label.TintColor = Gui.GetColor(key, false);

            AgeTooltip tooltip = this.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = this.guiSimulationProperty.Name;
                tooltip.Class = this.guiSimulationProperty.TooltipClass;
                // The anchor is cleared so the tooltip follows the mouse when it can.
                tooltip.Anchor = null;
                tooltip.AnchorMode = AgeTooltipAnchorMode.AnchorToMouseIfAvailable;
                tooltip.Context = this.GuiColonizedStarSystem.ColonizedStarSystem.SimulationObject;
                tooltip.Target = this.guiSimulationProperty;
            }
        }
    }

    public override void Unbind()
    {
        this.GuiColonizedStarSystem = null;

        base.Unbind();
    }
    #endregion

    #region Unity Framework
    protected override void Awake()
    {
        base.Awake();

        // Created once with a default property; Bind rebinds it to each column's key.
        this.guiSimulationProperty = new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemGrowth);
    }
    #endregion

    #region Callbacks
    private void ColonizedStarSystem_Refreshed(object sender)
    {
        if (!this.Shown)
        {
            return;
        }

        this.Refresh();
    }
    #endregion
}
