// Stand-in for the framework's GUI: a drag area keeps the state set on it.
using UnityEngine;

public class AgeControlDragArea : AgeControl
{

	public bool UseDragStarted { get; set; }

	public bool UseDragCompleted { get; set; }

	public GameObject OnDragStartedObject { get; set; }

	public string OnDragStartedMethod { get; set; }

	public GameObject OnDragCompletedObject { get; set; }

	public string OnDragCompletedMethod { get; set; }
}
