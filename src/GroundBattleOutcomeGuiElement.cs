/*
 * Holds the four texts shown for a ground battle outcome: a title and a description for the
 * attacker, and the same two for the defender. Each text is kept as a StaticString that the XML
 * serializer ignores. It is paired with a string property, and the serializer reads and writes
 * that string, which converts to and from the StaticString.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class GroundBattleOutcomeGuiElement : GuiElement
{
	[XmlIgnore]
	public virtual StaticString AttackerTitle
	{
		get;
		protected set;
	}

	[XmlElement("AttackerTitle")]
	public string XmlSerializableAttackerTitle
	{
		get
		{
			return this.AttackerTitle;
		}
		set
		{
			this.AttackerTitle = value;
		}
	}

	[XmlIgnore]
	public virtual StaticString AttackerDescription
	{
		get;
		protected set;
	}

	[XmlElement("AttackerDescription")]
	public string XmlSerializableAttackerDescription
	{
		get
		{
			return this.AttackerDescription;
		}
		set
		{
			this.AttackerDescription = value;
		}
	}

	[XmlIgnore]
	public virtual StaticString DefenderTitle
	{
		get;
		protected set;
	}

	[XmlElement("DefenderTitle")]
	public string XmlSerializableDefenderTitle
	{
		get
		{
			return this.DefenderTitle;
		}
		set
		{
			this.DefenderTitle = value;
		}
	}

	[XmlIgnore]
	public virtual StaticString DefenderDescription
	{
		get;
		protected set;
	}

	[XmlElement("DefenderDescription")]
	public string XmlSerializableDefenderDescription
	{
		get
		{
			return this.DefenderDescription;
		}
		set
		{
			this.DefenderDescription = value;
		}
	}
}
