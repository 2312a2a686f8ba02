using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;

/// <summary>
/// Gui data of the victory screen: the game statistics its graphs offer.
/// </summary>
public class VictoryScreenGuiElement : GuiElement
{
	private GameStatisticDefinition[] gameStatistics;

	[XmlElement("GameStatistic")]
	public XmlNamedReference[] GameStatisticReferences { get; set; }

	/// <summary>
	/// The statistics named by the data; names missing from the database are skipped.
	/// </summary>
	[XmlIgnore]
	public GameStatisticDefinition[] GameStatistics
	{
		get
		{
			if (this.gameStatistics == null)
			{
				List<GameStatisticDefinition> statistics = new List<GameStatisticDefinition>();
				IDatabase<GameStatisticDefinition> database = Databases.GetDatabase<GameStatisticDefinition>(false);
				if (database != null && this.GameStatisticReferences != null)
				{
					for (int i = 0; i < this.GameStatisticReferences.Length; i++)
					{
						GameStatisticDefinition definition;
						if (database.TryGetValue(this.GameStatisticReferences[i].Name, out definition))
						{
							statistics.Add(definition);
						}
					}
				}

				this.gameStatistics = statistics.ToArray();
			}

			return this.gameStatistics;
		}
	}
}
