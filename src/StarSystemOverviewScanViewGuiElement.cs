/*
 * Adds a list of empire ranking properties to the scan view window. Each property pairs a display
 * Name with a PropertyName, both StaticStrings set through string attributes.
 */
using Cyrotor;
using System.Xml.Serialization;

public class StarSystemOverviewScanViewGuiElement : ScanViewWindowGuiElement
{
	public class EmpireRankingProperty
	{
		[XmlIgnore]
		public virtual StaticString Name
		{
			get;
			protected set;
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlIgnore]
		public virtual StaticString PropertyName
		{
			get;
			protected set;
		}

		[XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return this.PropertyName;
			}
			set
			{
				this.PropertyName = value;
			}
		}
	}

	/// <summary>
	/// Read as an EmpireRankingProperties wrapper holding Property elements.
	/// </summary>
	[XmlArray("EmpireRankingProperties"), XmlArrayItem("Property", typeof(StarSystemOverviewScanViewGuiElement.EmpireRankingProperty))]
	public StarSystemOverviewScanViewGuiElement.EmpireRankingProperty[] EmpireRankingProperties
	{
		get;
		set;
	}
}
