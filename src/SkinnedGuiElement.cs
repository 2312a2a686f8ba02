/*
 * Extended GUI data with a SkinName attribute and a shared name for the mothership skin.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class SkinnedGuiElement : ExtendedGuiElement
{
	public static string MothershipSkinName = "Mothership";

	[XmlAttribute("SkinName")]
	public virtual string SkinName
	{
		get;
		protected set;
	}
}
