// The game's window of the labels of coordination requests on the galaxy map.
using System;
using Cyrotor;

public class CoordinationRequestLabelsWindow : GuiWindow
{
	public string[] HiddenLayerNames = new string[0];

	public bool CanShowRequestsDependingOnLayer(StaticString layerDescriptor)
	{
		return Array.IndexOf(this.HiddenLayerNames, (string)layerDescriptor) < 0;
	}
}
