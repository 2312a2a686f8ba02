using UnityEngine;

/// <summary>
/// Color slots animated on the graphics card: a slot is registered with a color, then moved to other
/// colors at a given speed, and freed.
/// </summary>
public interface IGPUColorEvolutionService
{
	bool Loaded { get; }

	int RegisterColorSlot(Color color);

	void ChangeColorSlot(int slotIndex, Color color, float speed);

	void ChangeColorSlot(int slotIndex, Color color, float delay, float speed);

	void FreeColorSlot(int slotIndex);

	int GetPredefinedColorSlotIndex(PredefinedGPUColor predefinedColor);
}
