// Stand-in for the framework's GUI data: the movie paths by type of a GUI element, as read from XML.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	public class GuiElementMovieCollection
	{
		[XmlElement("Movie")]
		public MovieDefinition[] MovieDefinitions { get; set; } = new MovieDefinition[0];

		public string this[StaticString type]
		{
			get
			{
				if (this.MovieDefinitions == null || type == null)
				{
					return null;
				}

				foreach (MovieDefinition definition in this.MovieDefinitions)
				{
					if (definition != null && definition.Type == type.ToString())
					{
						return definition.Path;
					}
				}

				return null;
			}
		}

		public class MovieDefinition
		{
			[XmlAttribute("Type")]
			public string Type { get; set; }

			[XmlAttribute("Path")]
			public string Path { get; set; }
		}
	}
}
