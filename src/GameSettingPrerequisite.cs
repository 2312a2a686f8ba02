using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// Holds when the session's game setting (a lobby data entry) has the value given as the element text.
/// </summary>
public class GameSettingPrerequisite : Prerequisite
{
	public GameSettingPrerequisite()
	{
	}

	[XmlAttribute("Name")]
	public string SettingName { get; set; }

	public override bool Check(PrerequisiteContext context)
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		string value = null;
		if (sessionService != null && sessionService.Session != null && !string.IsNullOrEmpty(this.SettingName))
		{
			value = sessionService.Session.GetLobbyData(this.SettingName);
		}
		bool met = value != null && string.Equals(value.Trim(), (this.PrerequisiteContent ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
		return met != this.Inverted;
	}
}
