using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a table: its columns, each with the prefab of its cells, its width, number format,
/// sorting and filters.
/// </summary>
public class TableGuiElement : GuiElement
{
	[XmlElement("Column")]
	public TableGuiElement.ColumnInfo[] Columns { get; set; } = new TableGuiElement.ColumnInfo[0];

	public class ColumnInfo
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (this.Name == null) ? null : this.Name.ToString();
			}

			set
			{
				this.Name = (value == null) ? null : new StaticString(value);
			}
		}

		/// <summary>
		/// Resource path of the cell prefab.
		/// </summary>
		[XmlAttribute("Prefab")]
		public string Prefab { get; set; }

		[XmlAttribute("Width")]
		public float Width { get; set; }

		/// <summary>
		/// Zero or less: the filter menu takes the column width.
		/// </summary>
		[DefaultValue(0f)]
		[XmlAttribute("FilterMenuWidth")]
		public float FilterMenuWidth { get; set; }

		[DefaultValue(0)]
		[XmlAttribute("DigitsNumber")]
		public int DigitsNumber { get; set; }

		[DefaultValue(false)]
		[XmlAttribute("Signed")]
		public bool Signed { get; set; }

		[DefaultValue(false)]
		[XmlAttribute("AutoResizeHeight")]
		public bool AutoResizeHeight { get; set; }

		[DefaultValue(false)]
		[XmlAttribute("DisableSorting")]
		public bool DisableSorting { get; set; }

		[XmlElement("Filter")]
		public string[] Filters { get; set; }
	}
}
