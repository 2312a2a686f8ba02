using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a window or screen, with the movies it may play by movie type (Default, Intro...).
/// </summary>
public class WindowGuiElement : GuiElement
{
	[XmlElement("Movies")]
	public WindowGuiElement.MovieCollection Movies { get; set; }

	public class MovieCollection
	{
		[XmlElement("Movie")]
		public WindowGuiElement.MovieDefinition[] MovieDefinitions { get; set; } = new WindowGuiElement.MovieDefinition[0];

		/// <summary>
		/// The path of the movie of that type; null when there is none.
		/// </summary>
		public string this[StaticString movieType]
		{
			get
			{
				if (this.MovieDefinitions == null || movieType == null)
				{
					return null;
				}

				for (int i = 0; i < this.MovieDefinitions.Length; i++)
				{
					if (this.MovieDefinitions[i] != null && this.MovieDefinitions[i].Type == movieType)
					{
						return this.MovieDefinitions[i].Path;
					}
				}

				return null;
			}
		}
	}

	public class MovieDefinition
	{
		[XmlIgnore]
		public StaticString Type { get; set; }

		[XmlAttribute("Type")]
		public string XmlSerializableType
		{
			get
			{
				return (this.Type == null) ? null : this.Type.ToString();
			}

			set
			{
				this.Type = (value == null) ? null : new StaticString(value);
			}
		}

		[XmlAttribute("Path")]
		public string Path { get; set; }
	}
}
