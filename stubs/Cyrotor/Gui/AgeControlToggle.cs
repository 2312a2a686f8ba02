// Stand-in for the framework's GUI: a toggle keeps its on/off state and the method it calls when switched.
using UnityEngine;

public class AgeControlToggle : AgeControl
{
	public bool State { get; set; }

	public GameObject OnSwitchObject { get; set; }

	public string OnSwitchMethod { get; set; }

	public object OnSwitchData { get; set; }

	public void Switch()
	{
		this.State = !this.State;
		this.InvokeCallback(this.OnSwitchObject, this.OnSwitchMethod);
	}
}
