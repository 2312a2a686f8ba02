// Stand-in for the framework's GUI animation: Anchor modifier keeps the values set on it.
public class AgeModifierAnchor : AgeModifier
{

	public bool AnimateLeft { get; set; }

	public bool AnimateLeftMargin { get; set; }

	public bool AnimateLeftOffset { get; set; }

	public bool AnimateRight { get; set; }

	public bool AnimateRightMargin { get; set; }

	public bool AnimateRightOffset { get; set; }

	public bool AnimateTop { get; set; }

	public bool AnimateTopMargin { get; set; }

	public bool AnimateTopOffset { get; set; }

	public bool AnimateBottom { get; set; }

	public bool AnimateBottomMargin { get; set; }

	public bool AnimateBottomOffset { get; set; }

	public float StartLeft { get; set; }

	public float StartLeftMargin { get; set; }

	public float StartLeftOffset { get; set; }

	public float StartRight { get; set; }

	public float StartRightMargin { get; set; }

	public float StartRightOffset { get; set; }

	public float StartTop { get; set; }

	public float StartTopMargin { get; set; }

	public float StartTopOffset { get; set; }

	public float StartBottom { get; set; }

	public float StartBottomMargin { get; set; }

	public float StartBottomOffset { get; set; }

	public float EndLeft { get; set; }

	public float EndLeftMargin { get; set; }

	public float EndLeftOffset { get; set; }

	public float EndRight { get; set; }

	public float EndRightMargin { get; set; }

	public float EndRightOffset { get; set; }

	public float EndTop { get; set; }

	public float EndTopMargin { get; set; }

	public float EndTopOffset { get; set; }

	public float EndBottom { get; set; }

	public float EndBottomMargin { get; set; }

	public float EndBottomOffset { get; set; }
}
