/// <summary>
/// Holds a symbol image, a value label and a highlight target, with no logic.
/// </summary>
public class ValueDuplet : GuiBehaviour
{
	public AgePrimitiveImage Symbol;

	public AgePrimitiveLabel Value;

	public GuiHighlightBaseTarget Highlight;
}
