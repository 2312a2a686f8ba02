/*
 * Lists the actions offered in the minor faction diplomacy window, one MinorAction element each.
 * Each ActionName attribute fills a StaticString action definition name through a string mirror.
 */
using Cyrotor;
using System.Xml.Serialization;

public class MinorFactionDiplomacyModalWindowGuiElement : WindowGuiElement
{
	[XmlElement(ElementName = "MinorAction")]
	public MinorFactionDiplomacyModalWindowGuiElement.MinorActionItem[] MinorActions
	{
		get;
		private set;
	}

	public class MinorActionItem
	{
		[XmlIgnore]
		public StaticString ActionDefinitionName
		{
			get;
			private set;
		}

		[XmlAttribute("ActionName")]
		public string XmlSerializableActionDefinitionName
		{
			get
			{
				return this.ActionDefinitionName;
			}
			private set
			{
				this.ActionDefinitionName = value;
			}
		}
	}
}
