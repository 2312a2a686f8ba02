// Stand-in for the framework's GUI: a text field keeps the state set on it.
using UnityEngine;

public class AgeControlTextField : AgeControl
{

	public AgePrimitiveLabel Label { get; set; }

	public bool Focused { get; set; }

	public GameObject OnValidateObject { get; set; }

	public string OnValidateMethod { get; set; }

	public void ReplaceInputText(string text)
	{
		if (this.Label != null)
		{
			this.Label.Text = text;
		}
	}

	public void AdvancedReplaceInputText(string text)
	{
		this.ReplaceInputText(text);
	}
}
