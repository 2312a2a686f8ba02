/*
 * Shows a planet's depletion state as an icon, a title and a tooltip, all taken from the GUI
 * element named after that state. While depletion is in progress, the texts are localized with the
 * remaining turns, coloured by direction, and the current and maximum depletion points.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PlanetDepletionStatusItem : GuiIconAndTitle
{
    public void Bind(Planet planet, GuiValueController valueController = null)
    {
        base.Bind(valueController);

        // The element name is the prefix followed by the state's enum name.
        GuiElement guiElement = Gui.GetGuiElement("PlanetDepletionState" + planet.GetDepletionState().ToString());
        Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);

        if (planet.IsDepletionInProgress())
        {
            int remainingTurns = planet.GetDepletionRemainingTurns();

            // Current points are floored to one decimal and the maximum is ceiled to no decimals.
            string currentDepletion = Gui.FormatAmount(planet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints), true, Gui.Rounding.Floor, false, 1);
            string depletionMax = Gui.FormatAmount(planet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionMax), true, Gui.Rounding.Ceil, false, 0);

            float depletionPerTurn = planet.GetDepletionPerTurn();

            // A positive per-turn amount means OnGoing in red; zero or negative means Reverting in
            // green.
            string depletionMode = depletionPerTurn > 0f ? "OnGoing" : "Reverting";
            UnityEngine.Color color = Gui.GetColor(depletionPerTurn > 0f ? "ColorNegativeRed" : "ColorPositiveGreen", false);

            // Counts of 999 or more show as 999+: 1200 turns gives 999+, 12 gives 12.
            string remainingTurnsString = Gui.ColorizeText(remainingTurns >= 999 ? "999+" : remainingTurns.ToString(), color);

            // The title key always takes the OnGoing suffix, while the tooltip key takes the mode
            // suffix.
            Title.Text = Gui.Localize(guiElement.Title + "OnGoing", remainingTurnsString);
            Tooltip.Content = Gui.Localize(guiElement.Description + depletionMode, remainingTurnsString, currentDepletion, depletionMax);
        }
        else
        {
            Title.Text = guiElement.Title;
            Tooltip.Content = guiElement.Description;
        }
    }

    public override void Unbind()
    {
        Tooltip.ReleaseData();
        base.Unbind();
    }
}
