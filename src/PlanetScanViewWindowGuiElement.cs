/*
 * Planet scan view data that extends the scan view window with planet stat categories. Categories
 * are read as repeated Category elements, each with a side and its stat entries.
 * PostDeserialization then sorts them into the left and right lists, so those lists are only
 * filled once it has run.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class PlanetScanViewWindowGuiElement : ScanViewWindowGuiElement
{
	public enum CategorySide
	{
		Left,
		Right
	}

	public class PlanetStatsCategory
	{
		[XmlIgnore]
		public StaticString Name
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

		[XmlAttribute]
		public PlanetScanViewWindowGuiElement.CategorySide Side
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Entry", Type = typeof(PlanetScanViewWindowGuiElement.PlanetStatsEntry))]
		public PlanetScanViewWindowGuiElement.PlanetStatsEntry[] Entries
		{
			get;
			set;
		}
	}

	public class PlanetStatsEntry
	{
		[XmlIgnore]
		public StaticString Name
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

		/// <summary>
		/// Unit text for a stat; an empty unit is left out when written.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string Unit
		{
			get;
			set;
		}
	}

	public List<PlanetScanViewWindowGuiElement.PlanetStatsCategory> CategoriesOnTheLeft = new List<PlanetScanViewWindowGuiElement.PlanetStatsCategory>();

	public List<PlanetScanViewWindowGuiElement.PlanetStatsCategory> CategoriesOnTheRight = new List<PlanetScanViewWindowGuiElement.PlanetStatsCategory>();

	[XmlElement(ElementName = "Category", Type = typeof(PlanetScanViewWindowGuiElement.PlanetStatsCategory))]
	public PlanetScanViewWindowGuiElement.PlanetStatsCategory[] Categories
	{
		get;
		set;
	}

	/// <summary>
	/// Keeps document order within each side and sends any side other than Left to the right list.
	/// For example, categories A Left, B Right and C Left give left A, C and right B. Expects one
	/// call per instance, since the lists are appended to without clearing.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Categories != null)
		{
			for (int i = 0; i < this.Categories.Length; i++)
			{
				if (this.Categories[i].Side == PlanetScanViewWindowGuiElement.CategorySide.Left)
				{
					this.CategoriesOnTheLeft.Add(this.Categories[i]);
				}
				else
				{
					this.CategoriesOnTheRight.Add(this.Categories[i]);
				}
			}
		}
	}
}
