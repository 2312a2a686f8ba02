// Stand-in for the framework's GUI data: a named GUI element (title, description, icons) loaded from the XML data files.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	public class GuiElement : DatatableElement
	{
		[XmlElement("Title")]
		public virtual string Title { get; set; }

		[XmlElement("Description")]
		public virtual string Description { get; set; }

		[XmlElement("Icons")]
		public GuiElementIconCollection Icons { get; set; }

		[XmlIgnore]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlElement("Model")]
		public string ModelPath { get; set; }

		public GameObject LoadModel()
		{
			if (string.IsNullOrEmpty(this.ModelPath))
			{
				return null;
			}

			return new GameObject(this.ModelPath);
		}
	}
}
