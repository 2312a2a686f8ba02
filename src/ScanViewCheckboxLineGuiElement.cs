/*
 * Defines a scan view checkbox line: the registry path whose bool sets the toggle, and the name of
 * the method the toggle calls on switch. DownloadableContentPrerequisite elements are read in as
 * its prerequisites.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class ScanViewCheckboxLineGuiElement : GuiElement
{
	[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	public Prerequisite[] Prerequisites
	{
		get;
		protected set;
	}

	[DefaultValue("")]
	[XmlAttribute("RegistryPath")]
	public string RegistryPath
	{
		get;
		set;
	}

	[DefaultValue("")]
	[XmlAttribute("OnClickMethod")]
	public string OnClickMethod
	{
		get;
		set;
	}
}
