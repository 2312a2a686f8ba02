// The game's GUI element holding the FIDSI display parameters (thresholds of the score lines).
public class FidsiParametersGuiElement : GuiElement
{
	public float[] FidsThresholds { get; set; }
}
