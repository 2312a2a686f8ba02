// Stand-in for the framework's GUI: a group of toggles of which one at most is on; the selection is kept in memory.
using UnityEngine;

public class GuiRadioGroup : GuiBehaviour
{
	private int currentSelection = -1;

	public AgeTransform TogglesTable;

	public int CurrentSelection
	{
		get
		{
			return this.currentSelection;
		}
		set
		{
			this.currentSelection = value;
			AgeControlToggle[] toggles = this.GetToggles();
			for (int index = 0; index < toggles.Length; index++)
			{
				toggles[index].State = index == value;
			}
		}
	}

	public AgeControlToggle CurrentToggle
	{
		get
		{
			AgeControlToggle[] toggles = this.GetToggles();
			return (this.currentSelection >= 0 && this.currentSelection < toggles.Length) ? toggles[this.currentSelection] : null;
		}
	}

	public void Load()
	{
		if (this.TogglesTable == null)
		{
			this.TogglesTable = this.AgeTransform;
		}
	}

	public void Unload()
	{
		this.currentSelection = -1;
	}

	private AgeControlToggle[] GetToggles()
	{
		AgeTransform table = this.TogglesTable ?? this.AgeTransform;
		return table.GetComponentsInChildren<AgeControlToggle>();
	}
}
