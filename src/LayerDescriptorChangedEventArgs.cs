/*
 * Event data carrying one StaticString, TargetLayerDescriptor, set in the constructor and not
 * publicly settable afterwards.
 */
using Cyrotor;

public class LayerDescriptorChangedEventArgs : System.EventArgs
{
	public LayerDescriptorChangedEventArgs(StaticString targetLayerDescriptor)
	{
		this.TargetLayerDescriptor = targetLayerDescriptor;
	}

	public StaticString TargetLayerDescriptor { get; private set; }
}
