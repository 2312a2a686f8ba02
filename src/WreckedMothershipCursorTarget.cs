/*
 * Cursor target for a wrecked mothership at a galaxy node. Load attaches the node and Release
 * clears it. Show and Hide set the Visible flag and activate or deactivate the game object
 * together, and highlighting adds or removes its mouse key.
 */
using Cyrotor.Unity.View;
using UnityEngine;

public class WreckedMothershipCursorTarget : CursorTarget
{
	public GalaxyNode GalaxyNode { get; private set; }

	public bool Visible { get; private set; }

	public void Load(GalaxyNode galaxyNode)
	{
		this.GalaxyNode = galaxyNode;
	}

	public override void Release()
	{
		this.GalaxyNode = null;
		base.Release();
	}

	public void Show()
	{
		this.Visible = true;
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.Visible = false;
		base.gameObject.SetActive(false);
	}

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		if (highlighted)
		{
			base.AddMouseKey(WreckedMothershipCursorTarget.ClassNameMouseKey);
			return;
		}
		base.RemoveMouseKeyAdded();
	}

	public Transform FeedbackTarget;

	private static readonly Cyrotor.StaticString ClassNameMouseKey = new Cyrotor.StaticString("WreckedMothershipCursorTarget");
}
