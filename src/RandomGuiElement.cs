/*
 * GUI element whose title is drawn at random from a Titles list on each read.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class RandomGuiElement : GuiElement
{
	[XmlIgnore]
	public override string Title
	{
		get
		{
			if (this.Titles == null)
			{
				return null;
			}
			// Random.Range with int bounds excludes the maximum, so three titles give an index of
			// 0, 1 or 2.
			return this.Titles[UnityEngine.Random.Range(0, this.Titles.Length)];
		}
		set
		{
			// XmlIgnore keeps the serializer from setting Title, which would throw.
			throw new NotImplementedException("RandomGuiElement.Title.set");
		}
	}

	[XmlArray("Titles"), XmlArrayItem("Title")]
	public string[] Titles
	{
		get;
		set;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Titles == null)
		{
			Data.LogError("{0} {1} has no Titles.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
		else if (this.Titles.Length == 1)
		{
			Data.LogError("{0} {1} has only 1 Title.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}
