using Cyrotor.Unity.Framework;

/// <summary>
/// Draws the resource output circles of the star systems; a system registers a slot, then sets its data.
/// </summary>
public interface IFIDSIRendererService : IService
{
	int RegisterFIDSISlot();

	void UnregisterFIDSISlot(int slotIndex);

	void SetFIDSIData(int slotIndex, FIDSIToRender data);

	float GetFIDSIRadius(float value);
}
