/// <summary>
/// Cursor target for a galaxy link that holds start and destination node positions and adds its
/// class mouse key while highlighted, removing it when the highlight ends.
/// </summary>
public class GalaxyLinkCursorTarget : GalaxyEntityCursorTarget<GalaxyLink>
{
	public NodePosition StartPosition { get; set; }

	public NodePosition DestinationPosition { get; set; }

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		if (highlighted)
		{
			base.AddMouseKey(GalaxyLinkCursorTarget.ClassNameMouseKey);
			return;
		}
		base.RemoveMouseKeyAdded();
	}

	private static readonly Cyrotor.StaticString ClassNameMouseKey = new Cyrotor.StaticString("GalaxyLinkCursorTarget");
}
