using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// A contextual prompt read from the GUI data: its buttons (each calling back its client by name)
/// and the components shown in it.
/// </summary>
public class ContextualPromptGuiElement : GuiElement
{
	[XmlElement("ShowCloseButton")]
	public bool ShowCloseButton { get; set; }

	[XmlElement("CloseOnExternalClick")]
	public bool CloseOnExternalClick { get; set; }

	[XmlElement("PromptButton")]
	public PromptButtonElement[] PromptButtonElements { get; set; }

	[XmlElement("PromptComponent")]
	public PromptComponentElement[] PromptComponentElements { get; set; }

	public class PromptButtonElement : GuiElement
	{
		[XmlAttribute("Callback")]
		public string Callback { get; set; }
	}

	public class PromptComponentElement
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("PrefabPath")]
		public string PrefabPath { get; set; }
	}
}
