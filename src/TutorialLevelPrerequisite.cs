/*
 * Passes when the empire's TutorialLevel property is at least the level named in the prerequisite
 * text.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class TutorialLevelPrerequisite : Prerequisite
{
	private TutorialLevel level;

	private string prerequisiteContent;

	public TutorialLevelPrerequisite()
	{
	}

	[XmlText]
	public override string PrerequisiteContent
	{
		get
		{
			return this.prerequisiteContent;
		}
		protected set
		{
			this.prerequisiteContent = value;
			// The text is parsed as a TutorialLevel name when set; Enum.Parse throws for an
			// unknown name.
			this.level = (TutorialLevel)Enum.Parse(typeof(TutorialLevel), this.prerequisiteContent);
		}
	}

	public override bool Check(PrerequisiteContext context)
	{
		return (int)this.level <= (int)context.SimulationObject.GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
	}
}
