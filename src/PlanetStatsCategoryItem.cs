/// <summary>
/// One category of planet stats in the planet scan view: its title, and a line for each entry with the
/// planet's value.
/// </summary>
public class PlanetStatsCategoryItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel EntriesLabel;

	public PlanetScanViewWindowGuiElement.PlanetStatsCategory Category { get; private set; }

	/// <summary>
	/// Stores the category and sets the localized title, then writes one line per entry; a null
	/// Entries array leaves the label text empty.
	/// </summary>
	public void Refresh(PlanetScanViewWindowGuiElement.PlanetStatsCategory category, PlanetScanViewWindow window)
	{
		this.Category = category;
		if (this.TitleLabel != null)
		{
			this.TitleLabel.Text = Gui.Localize("%" + category.Name + "Title");
		}
		System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
		foreach (PlanetScanViewWindowGuiElement.PlanetStatsEntry entry in category.Entries ?? new PlanetScanViewWindowGuiElement.PlanetStatsEntry[0])
		{
			string name = entry.XmlSerializableName;
			// The value is the base-stat draw plus one draw from each modifier, all using the
			// window's Random; for example, base 3 with modifiers 1.5 and 0.25 gives 4.75.
			float value = GuiPlanetTypeBaseStats.Draw(window.GuiPlanetTypeBaseStats.Stats, name, window.Random);
			foreach (GuiPlanetStatsModifier modifier in window.GuiPlanetStatsModifiers)
			{
				value += GuiPlanetTypeBaseStats.Draw(modifier.Stats, name, window.Random);
			}
			// At most two decimals are shown, and TrimEnd drops the trailing space left when the
			// unit is empty.
			lines.Add(string.Format("{0} {1:0.##} {2}", Gui.Localize("%" + name + "Title"), value, entry.Unit).TrimEnd());
		}
		if (this.EntriesLabel != null)
		{
			this.EntriesLabel.Text = string.Join("\n", lines.ToArray());
		}
	}
}
