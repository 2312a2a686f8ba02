/*
 * Shows a target fleet's title, its command points as current/maximum followed by a coloured
 * symbol, and its health as text plus a gauge ratio. The symbol's GUI element is looked up once by
 * the MaximumCommandPoints key and then cached. The tooltip is optional and, when present, targets
 * the garrison with its displayed empire as context.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class TargetFleetLine : GuiBehaviour
{
    public static readonly StaticString MaxCommandPointName = new StaticString("MaximumCommandPoints");

    public static readonly string CommandPointFormat = "{0}/{1} {2}";

    public static readonly string HPFormat = "{0}/{1}";

    public AgePrimitiveLabel FleetTitle;

    public AgePrimitiveLabel CommandPointLabel;

    public ProgressGauge HealthGauge;

    public AgePrimitiveLabel HealthLabel;

    public AgeTooltip Tooltip;

    /// <summary>
    /// Filled on first use by CommandPointGuiElmt and reused afterwards.
    /// </summary>
    private Cyrotor.Unity.Gui.ExtendedGuiElement commandPointGuiElement;

    public GuiGarrison GuiGarrison
    {
        get;
        private set;
    }

    private Cyrotor.Unity.Gui.ExtendedGuiElement CommandPointGuiElmt
    {
        get
        {
            if (this.commandPointGuiElement == null)
            {
                commandPointGuiElement = Gui.GetExtendedGuiElement(MaxCommandPointName);
            }
            return commandPointGuiElement;
        }
    }

    public void Bind(GuiGarrison garrison)
    {
        this.GuiGarrison = garrison;

        this.FleetTitle.Text = garrison.Title;

        // Both values are converted with ToInt before formatting, so the label shows whole
        // numbers.
        var commandPoint = garrison.CommandPoints.ToInt();
        var maxCommandPoint = garrison.MaximumCommandPoints.ToInt();

        string commandPointString = Gui.ColorizeText(CommandPointGuiElmt.SymbolString, CommandPointGuiElmt.Color);
        // With 3 of 5 points the label reads "3/5 " followed by the coloured symbol.
        this.CommandPointLabel.Text = string.Format(CommandPointFormat, commandPoint, maxCommandPoint, commandPointString);

        var health = garrison.Health;
        var maxHealth = garrison.MaximumHealth;

        this.HealthLabel.Text = string.Format(HPFormat, health.ToInt(), maxHealth.ToInt());
        // The gauge gets health as a ratio on a 0–1 range: 30 of 120 gives 0.25.
        this.HealthGauge.Refresh(0, 1, health / maxHealth);

        if (this.Tooltip != null)
        {
            this.Tooltip.Content = this.GuiGarrison.Name;
            this.Tooltip.Class = this.GuiGarrison.TooltipClass;
            this.Tooltip.Target = this.GuiGarrison;
            this.Tooltip.Context = this.GuiGarrison.DisplayedEmpire;
        }
    }
}
