// Stand-in for the framework's colour palettes: named colours with tags, loaded from the GUI data files.
namespace Cyrotor.Unity.Gui
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	public class Palette : DatatableElement
	{
		[XmlElement("Color")]
		public Palette.ColorInfo[] Colors = new Palette.ColorInfo[0];

		public class ColorInfo
		{
			[XmlAttribute]
			public string Name;

			[XmlElement("Tag")]
			public List<string> Tags;

			public Palette.ColorValue Color;

			public UnityEngine.Color ToColor()
			{
				return new UnityEngine.Color(this.Color.Red / 255f, this.Color.Green / 255f, this.Color.Blue / 255f, this.Color.Alpha / 255f);
			}
		}

		public struct ColorValue
		{
			[XmlAttribute]
			public byte Red;

			[XmlAttribute]
			public byte Green;

			[XmlAttribute]
			public byte Blue;

			[XmlAttribute]
			public byte Alpha;
		}
	}
}
