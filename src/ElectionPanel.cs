using UnityEngine;

/// <summary>
/// One step of the election modal window. It is shown with the handler to call once its step is done and
/// the arguments of the step; the window's Next button sends it OnNextStepCb.
/// </summary>
public class ElectionPanel : GuiPanel
{
	protected ElectionModalWindow.ElectionGuiReadyHandler OnGuiReady { get; private set; }

	protected object[] Arguments { get; private set; }

	public void Show(ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
	{
		this.OnGuiReady = onGuiReady;
		this.Arguments = args ?? new object[0];
		this.Show(false);
	}

	protected virtual object[] GetStepResult()
	{
		return new object[0];
	}

	protected virtual void OnNextStepCb(GameObject obj = null)
	{
		ElectionModalWindow.ElectionGuiReadyHandler onGuiReady = this.OnGuiReady;
		this.OnGuiReady = null;
		if (onGuiReady != null)
		{
			onGuiReady(this.GetStepResult());
		}
	}
}
