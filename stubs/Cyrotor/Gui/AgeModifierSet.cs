// Stand-in for the framework's GUI animation: a set of modifier items on a transform (blank ones made when asked for); starting it completes at once.
using UnityEngine;

public class AgeModifierSet : MonoBehaviour
{
	private AgeModifierItem[] modifierItems = new AgeModifierItem[0];

	public AgeModifierItem[] ModifierItems
	{
		get
		{
			return this.modifierItems;
		}
		set
		{
			this.modifierItems = value ?? new AgeModifierItem[0];
		}
	}

	public bool ModifiersRunning { get; set; }

	public AgeTransform AgeTransform
	{
		get
		{
			return this.GetComponent<AgeTransform>();
		}
	}

	// An item the set's prefab would hold for the target is made blank the first time it is asked for.
	public AgeModifierItem GetModifierItem(string componentName, string propertyName)
	{
		AgeModifierItem item;
		if (!this.TryGetModifierItem(componentName, propertyName, out item))
		{
			item = new AgeModifierItem();
			item.TargetComponentName = componentName;
			item.TargetPropertyName = propertyName;
			AgeModifierItem[] items = new AgeModifierItem[this.modifierItems.Length + 1];
			this.modifierItems.CopyTo(items, 0);
			items[this.modifierItems.Length] = item;
			this.modifierItems = items;
		}

		return item;
	}

	public bool TryGetModifierItem(string componentName, string propertyName, out AgeModifierItem item)
	{
		foreach (AgeModifierItem candidate in this.modifierItems)
		{
			if (candidate != null && candidate.TargetComponentName == componentName && candidate.TargetPropertyName == propertyName)
			{
				item = candidate;
				return true;
			}
		}

		item = null;
		return false;
	}

	public void StartModifiers(bool forward = true, bool recursive = false)
	{
		this.ModifiersRunning = false;
	}

	public void ResetModifiers(bool toStart = true, bool resetValues = true)
	{
		this.ModifiersRunning = false;
	}

	public void AnimateTo(string componentName, string propertyName, float value)
	{
		AgeModifierItem item = this.GetModifierItem(componentName, propertyName);
		if (item != null)
		{
			item.SetValue(1, value);
		}
	}

	public AgeModifierSetTemplate Template { get; set; }

	public void Animate(string componentName, string propertyName, float startValue, float endValue, bool reverse)
	{
		AgeModifierItem item = this.GetModifierItem(componentName, propertyName);
		if (item != null)
		{
			item.SetValue(0, startValue);
			item.SetValue(1, endValue);
		}
	}
}
