// Stand-in for the framework's GUI data: a GUI element with colour, symbol, alternative texts, sounds and movies.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using UnityEngine;

	public class ExtendedGuiElement : GuiElement
	{
		[XmlIgnore]
		public Color Color { get; set; } = Color.white;

		[XmlElement("Color")]
		public string XmlSerializableColor
		{
			get
			{
				return AgeUtils.ColorToHexaKey(this.Color).Trim('#');
			}
			set
			{
				this.Color = ExtendedGuiElement.ParseColor(value);
			}
		}

		[XmlElement("SymbolString")]
		public string SymbolString { get; set; }

		[XmlElement("AltTitle")]
		public string AltTitle { get; set; }

		[XmlElement("AltDescription")]
		public string AltDescription { get; set; }

		[XmlElement("Sounds")]
		public GuiElementSoundCollection Sounds { get; set; }

		[XmlElement("Movies")]
		public GuiElementMovieCollection Movies { get; set; }

		[XmlElement("Tooltip")]
		public GuiTooltipElement TooltipElement { get; set; }

		// Reads "RRGGBB" or "RRGGBBAA" hexadecimal; anything else gives white.
		private static Color ParseColor(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Color.white;
			}

			text = text.Trim().TrimStart('#').TrimEnd('#');
			uint value;
			if ((text.Length != 6 && text.Length != 8) || !uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out value))
			{
				return Color.white;
			}

			if (text.Length == 6)
			{
				value = (value << 8) | 0xFF;
			}

			return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
		}
	}
}
