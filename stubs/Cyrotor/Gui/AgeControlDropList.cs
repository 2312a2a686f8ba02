// Stand-in for the framework's GUI: a drop list keeps the state set on it and calls its method when an item is selected.
using System.Collections.Generic;
using UnityEngine;

public class AgeControlDropList : AgeControl
{

	public int SelectedItem { get; set; }

	public string[] ItemTable { get; set; }

	public GameObject OnSelectObject { get; set; }

	public string OnSelectMethod { get; set; }

	public void SelectItem(int index)
	{
		this.SelectedItem = index;
		this.InvokeCallback(this.OnSelectObject, this.OnSelectMethod);
	}

	public List<Texture2D> Icons { get; private set; } = new List<Texture2D>();

	public List<string> Tooltips { get; private set; } = new List<string>();

	public void SetIcons(List<Texture2D> icons)
	{
		this.Icons = icons ?? new List<Texture2D>();
	}

	public void SetTooltips(List<string> tooltips)
	{
		this.Tooltips = tooltips ?? new List<string>();
	}
}
