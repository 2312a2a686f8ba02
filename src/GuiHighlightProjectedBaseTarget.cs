/// <summary>
/// A highlight target placed on an element drawn in projection, such as a sector of a radial gauge.
/// </summary>
public class GuiHighlightProjectedBaseTarget : GuiHighlightBaseTarget
{
	/// <summary>
	/// The screen the element is projected on.
	/// </summary>
	public AgeScreen ProjectionScreen { get; set; }
}
