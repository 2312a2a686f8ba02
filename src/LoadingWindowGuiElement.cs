/*
 * Loading window data whose texture paths come from repeated, unwrapped TexturePath elements.
 */
using System.Xml.Serialization;

public class LoadingWindowGuiElement : WindowGuiElement
{
	[XmlElement("TexturePath", typeof(string))]
	public string[] TexturePaths
	{
		get;
		private set;
	}
}
