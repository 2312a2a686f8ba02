/*
 * Names a fleet status for the GUI and says whether its corners animate. It holds shared name
 * constants for the intercepted, invisible, invisibility-detected and vision-strength states.
 * Every instance reports the same tooltip class and category.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiFleetStatus : GuiWrapper
{
    /// <summary>
    /// The status name becomes the wrapper name; corners are not animated unless asked.
    /// </summary>
    public GuiFleetStatus(StaticString statusName, bool animatedCorners = false) : base(statusName) { AnimatedCorners = animatedCorners; }

    public bool AnimatedCorners { get; private set; }

    public override string TooltipClass
    {
        get
        {
            return ReadOnlyTooltipClass;
        }
    }

    public override string Category
    {
        get
        {
            return ReadOnlyCategory;
        }
    }

    public static readonly StaticString FleetStatusIntercepted = (StaticString)"FleetStatusIntercepted";
    public static readonly StaticString FleetStatusInvisible = (StaticString)"FleetStatusInvisible";
    public static readonly StaticString FleetStatusInvisibilityDetected = (StaticString)"FleetStatusInvisibilityDetected";
    public static readonly StaticString FleetStatusVisionStrength = (StaticString)"FleetStatusVisionStrength";
    private static readonly StaticString ReadOnlyTooltipClass = (StaticString)"FleetStatus";
    private static readonly StaticString ReadOnlyCategory = (StaticString)"CategoryFleetStatus";
}
