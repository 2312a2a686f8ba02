/*
 * Adds a target effect to extended GUI data, stored as a StaticString and serialized through a
 * string mirror in a TargetEffect element.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class ResourceGuiElement : ExtendedGuiElement
{
	[XmlIgnore]
	public StaticString TargetEffect
	{
		get;
		private set;
	}

	[XmlElement("TargetEffect")]
	public string XmlSerializableTargetEffect
	{
		get
		{
			return this.TargetEffect;
		}
		set
		{
			this.TargetEffect = value;
		}
	}
}
