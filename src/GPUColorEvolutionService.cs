// Stand-in for the renderer's colour slots on the graphics card: it keeps each slot's colour and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class GPUColorEvolutionService : IGPUColorEvolutionService
{
	private readonly List<Color> colors = new List<Color> { Color.white };

	private readonly Stack<int> freeSlots = new Stack<int>();

	public bool Loaded
	{
		get
		{
			return true;
		}
	}

	public int RegisterColorSlot(Color color)
	{
		if (this.freeSlots.Count > 0)
		{
			int slotIndex = this.freeSlots.Pop();
			this.colors[slotIndex] = color;
			return slotIndex;
		}

		this.colors.Add(color);
		return this.colors.Count - 1;
	}

	public void ChangeColorSlot(int slotIndex, Color color, float speed)
	{
		this.ChangeColorSlot(slotIndex, color, 0f, speed);
	}

	public void ChangeColorSlot(int slotIndex, Color color, float delay, float speed)
	{
		if (slotIndex > 0 && slotIndex < this.colors.Count)
		{
			this.colors[slotIndex] = color;
		}
	}

	// The predefined slot (white, opaque) is shared and never freed.
	public void FreeColorSlot(int slotIndex)
	{
		if (slotIndex > 0 && slotIndex < this.colors.Count && !this.freeSlots.Contains(slotIndex))
		{
			this.freeSlots.Push(slotIndex);
		}
	}

	public int GetPredefinedColorSlotIndex(PredefinedGPUColor predefinedColor)
	{
		return 0;
	}
}
