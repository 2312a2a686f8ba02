/*
 * Cursor target for a star system in the galaxy view. It never passes selection validation, and it
 * can be highlighted only when the active player's empire has explored the node to at least
 * Identified. Highlight and selection changes drive a feedback component loaded lazily from a
 * serialized selector object. They are also passed on to the GalaxyStarSystem unless
 * NotifyGalaxyEntity is false. Subclasses can override the mouse key, the notification flag and
 * the visibility test.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GalaxyStarSystemCursorTarget : GalaxyEntityCursorTarget<GalaxyStarSystem>
{
	public GalaxyStarSystem GalaxyStarSystem { get; private set; }

	protected virtual Cyrotor.StaticString MouseKeyClassName
	{
		get
		{
			return new Cyrotor.StaticString("GalaxyStarSystemCursorTarget");
		}
	}

	protected virtual bool NotifyGalaxyEntity
	{
		get
		{
			return true;
		}
	}

	public override bool ValidateSelection()
	{
		return false;
	}

	public override bool ValidateHighlight()
	{
		// A subclass's VisibleByCurrentEmpire override changes this check without overriding the
		// method.
		return base.ValidateHighlight() && this.VisibleByCurrentEmpire();
	}

	public override void Release()
	{
		if (this.highlightAndSelectionFeedback != null)
		{
			this.highlightAndSelectionFeedback.Release();
			this.highlightAndSelectionFeedback = null;
		}
		base.Release();
	}

	protected override void Awake()
	{
		base.Awake();
		// The service is fetched on Awake and used by VisibleByCurrentEmpire, so visibility checks
		// rely on Awake having run.
		this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		this.GalaxyStarSystem = base.Entity;
		this.LoadIFN();
	}

	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		base.OnSelectionChanged(previouslySelected, selected);
		this.LoadIFN();
		if (this.highlightAndSelectionFeedback)
		{
			this.highlightAndSelectionFeedback.Selected = selected;
		}
		if (this.NotifyGalaxyEntity && this.GalaxyStarSystem != null)
		{
			this.GalaxyStarSystem.OnSelectionChanged(previouslySelected, selected);
		}
	}

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		if (highlighted)
		{
			// The mouse key is added only for systems that can be zoomed on, but
			// RemoveMouseKeyAdded runs on unhighlight either way.
			if (this.GalaxyStarSystem.CanBeZoomedOn())
			{
				base.AddMouseKey(this.MouseKeyClassName);
			}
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
		if (this.NotifyGalaxyEntity && this.GalaxyStarSystem != null)
		{
			this.GalaxyStarSystem.OnHighlightChanged(previouslyHighlighted, highlighted);
		}
	}

	protected virtual bool VisibleByCurrentEmpire()
	{
		// The cast yields null when the active empire is not a MajorEmpire, and that null is
		// passed on to GetState.
		MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
		EntityExploration.State state = this.GalaxyStarSystem.Node.Exploration.GetState(majorEmpire);
		return state >= EntityExploration.State.Identified;
	}

	/// <summary>
	/// This runs once. The flag is set even when no component is found.
	/// </summary>
	private void LoadIFN()
	{
		if (!this.loaded)
		{
			this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
			this.loaded = true;
		}
	}

	protected IPlayerControllerRepositoryService playerControllerRepositoryService;

	[SerializeField]
	private GameObject selectorGameObject;

	private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;

	private bool loaded;
}
