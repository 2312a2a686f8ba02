// Stand-in for the framework's GUI: a text label keeps the text and formatting set on it; nothing is drawn.
using UnityEngine;

public class AgePrimitiveLabel : AgePrimitive
{
	private string text = string.Empty;

	public string Text
	{
		get
		{
			return this.text;
		}
		set
		{
			this.text = value ?? string.Empty;
		}
	}

	public AgeFont Font { get; set; }

	public int UsedSize { get; set; } = 12;

	public bool AutoTruncate { get; set; }

	public bool WordWrap { get; set; }

	public bool ForceCaps { get; set; }

	public bool AdjustHeightToContent { get; set; }

	public AgeTextAnchor Alignment { get; set; }

	public System.Collections.Generic.List<string> TextLines
	{
		get
		{
			return new System.Collections.Generic.List<string>(this.text.Split('\n'));
		}
	}

	public float ComputeTextWidth(string value, bool ignoreTruncation = false, bool forceCaps = false)
	{
		return (value == null) ? 0f : value.Length * 7f;
	}

	public AgeTextAnchor Alignement
	{
		get
		{
			return this.Alignment;
		}
		set
		{
			this.Alignment = value;
		}
	}

	public int CurrentLine { get; set; } = -1;

	public int CurrentCharInLine { get; set; } = -1;

	public void ComputeText()
	{
	}
}
