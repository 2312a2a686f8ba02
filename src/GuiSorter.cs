using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// GUI data giving the display order of names (e.g. constructible categories): listed names come
/// first, in their listed order.
/// </summary>
public class GuiSorter : DatatableElement
{
	[XmlElement("Element")]
	public string[] Elements { get; set; }

	public int Compare(string x, string y)
	{
		return this.IndexOf(x).CompareTo(this.IndexOf(y));
	}

	private int IndexOf(string name)
	{
		int index = (this.Elements != null) ? Array.IndexOf(this.Elements, name) : -1;
		return (index < 0) ? int.MaxValue : index;
	}
}
