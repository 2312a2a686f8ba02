using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// GUI data of the fleets screen: the fleet action buttons it shows, each naming its action and its control.
/// </summary>
public class FleetsScreenGuiElement : GuiElement
{
	[XmlElement("FleetActionButton")]
	public FleetsScreenGuiElement.FleetActionButton[] FleetActionButtons { get; set; }

	public class FleetActionButton
	{
		[XmlIgnore]
		public StaticString ActionDefinitionName { get; private set; }

		[XmlAttribute("ActionName")]
		public string XmlSerializableActionDefinitionName
		{
			get
			{
				return this.ActionDefinitionName;
			}
			set
			{
				this.ActionDefinitionName = value;
			}
		}

		/// <summary>
		/// The button or toggle class that shows the action on the fleets screen; none for an action
		/// that is only considered for idle fleets.
		/// </summary>
		[XmlAttribute("Control")]
		public string Control { get; set; }
	}
}
