/*
 * Cursor target for a colonized star system's probe bay. Highlighting adds or removes its class
 * mouse key. Highlight and selection changes are mirrored on a feedback component fetched once
 * from a serialized selector object, and Release releases and drops that component.
 */
using Cyrotor.Unity.View;
using UnityEngine;

public class ProbeBayCursorTarget : CursorTarget
{
	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public override void Release()
	{
		if (this.highlightAndSelectionFeedback != null)
		{
			this.highlightAndSelectionFeedback.Release();
			this.highlightAndSelectionFeedback = null;
		}
		base.Release();
	}

	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		base.OnSelectionChanged(previouslySelected, selected);
		this.LoadIFN();
		if (this.highlightAndSelectionFeedback)
		{
			this.highlightAndSelectionFeedback.Selected = selected;
		}
	}

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		if (highlighted)
		{
			base.AddMouseKey(ProbeBayCursorTarget.ClassNameMouseKey);
		}
		else
		{
			base.RemoveMouseKeyAdded();
		}
		this.LoadIFN();
		if (this.highlightAndSelectionFeedback)
		{
			this.highlightAndSelectionFeedback.Highlighted = highlighted;
		}
	}

	/// <summary>
	/// The loaded flag limits the GetComponent lookup to the first call, whether or not a component
	/// was found.
	/// </summary>
	private void LoadIFN()
	{
		if (!this.loaded)
		{
			this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
			this.loaded = true;
		}
	}

	[SerializeField]
	private GameObject selectorGameObject;

	private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;

	private bool loaded;

	private static readonly Cyrotor.StaticString ClassNameMouseKey = new Cyrotor.StaticString("ProbeBayCursorTarget");
}
