/*
 * Describes the main menu as XML. Each Entry element has a name plus colored and enabled flags,
 * and may hold SubEntry elements with the same three attributes but no further nesting.
 */
using System;
using System.Xml.Serialization;

public class MainMenuScreenGuiElement : WindowGuiElement
{
	[XmlElement(ElementName = "Entry", Type = typeof(MainMenuScreenGuiElement.MainMenuEntry))]
	public MainMenuScreenGuiElement.MainMenuEntry[] Entries
	{
		get;
		set;
	}

	public class MainMenuEntry
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool Colored
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Sub-entries repeat directly inside their Entry, with no wrapper element.
		/// </summary>
		[XmlElement(ElementName = "SubEntry", Type = typeof(MainMenuScreenGuiElement.MainMenuSubEntry))]
		public MainMenuScreenGuiElement.MainMenuSubEntry[] SubEntries
		{
			get;
			set;
		}
	}

	public class MainMenuSubEntry
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool Colored
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool Enabled
		{
			get;
			set;
		}
	}
}
