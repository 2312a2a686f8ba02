using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Display data of a planet type for the planet scan view, looked up by planet type name.
/// </summary>
public class GuiPlanetTypeBaseStats : DatatableElement
{
	[XmlElement(ElementName = "Stat", Type = typeof(GuiPlanetTypeBaseStats.Stat))]
	public GuiPlanetTypeBaseStats.Stat[] Stats { get; set; }

	/// <summary>
	/// The value of the named figure, drawn between its stat's bounds from the planet's seeded random; 0 when
	/// no stat names it.
	/// </summary>
	public static float Draw(GuiPlanetTypeBaseStats.Stat[] stats, string name, System.Random random)
	{
		double roll = random.NextDouble();
		for (int index = 0; stats != null && index < stats.Length; index++)
		{
			if (stats[index].Name == name)
			{
				return stats[index].Min + (float)((stats[index].Max - stats[index].Min) * roll);
			}
		}
		return 0f;
	}

	public class Stat
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public float Min { get; set; }

		[XmlAttribute]
		public float Max { get; set; }
	}
}
