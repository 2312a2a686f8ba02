// Stand-in for the framework's GUI: a button keeps the target and method it calls when activated.
using UnityEngine;

public class AgeControlButton : AgeControl
{
	public GameObject OnActivateObject { get; set; }

	public string OnActivateMethod { get; set; }

	public object OnActivateData { get; set; }

	public object OnActivateDataObject { get; set; }

	public void Activate()
	{
		this.InvokeCallback(this.OnActivateObject, this.OnActivateMethod);
	}
}
