// Stand-in for the framework's GUI: a modal window that hides itself on cancel.
using UnityEngine;

public class GuiModalWindow : Cyrotor.Unity.Gui.GuiWindow
{
	protected virtual void OnCancelCb(GameObject sender = null)
	{
		this.Hide(false);
	}
}
