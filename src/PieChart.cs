using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pie chart of named values, each sector with its icon and color; HoverSectorIndex is the sector
/// under the cursor, -1 for none.
/// </summary>
public class PieChart : GuiBehaviour
{
	private readonly List<float> values = new List<float>();

	private readonly List<string> keys = new List<string>();

	private readonly List<Texture2D> icons = new List<Texture2D>();

	private readonly List<Color> colors = new List<Color>();

	public int HoverSectorIndex { get; set; } = -1;

	public IList<float> Values
	{
		get
		{
			return this.values;
		}
	}

	public IList<string> Keys
	{
		get
		{
			return this.keys;
		}
	}

	public void SetContent(List<float> values, List<string> keys, List<Texture2D> icons, List<Color> colors)
	{
		this.values.Clear();
		this.values.AddRange(values);
		this.keys.Clear();
		this.keys.AddRange(keys);
		this.icons.Clear();
		this.icons.AddRange(icons);
		this.colors.Clear();
		this.colors.AddRange(colors);
		if (this.HoverSectorIndex >= this.values.Count)
		{
			this.HoverSectorIndex = -1;
		}
	}
}
