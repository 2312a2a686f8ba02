// Stand-in for the framework's GUI: a hover area keeps the state set on it.
using UnityEngine;

public class AgeControlHoverArea : AgeControl
{

	public void MouseEnter(Vector3 cursor)
	{
		this.Hovered = true;
	}

	public void MouseLeave(Vector3 cursor)
	{
		this.Hovered = false;
	}
}
