/*
 * System traitors action that runs over time on a colonized star system without any context.
 * Duration is read from an XML attribute of the same name. Building a context always logs an error
 * and returns null.
 */
using System.Xml.Serialization;

[XmlType("TimedSystemTraitorsAction")]
[XmlRoot("TimedSystemTraitorsAction")]
public class TimedSystemTraitorsActionDefinition : SystemTraitorsActionDefinition
{
	public override bool IsContextNeeded
	{
		get
		{
			return false;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Read from XML without a default or a range check in this class.
	/// </summary>
	[XmlAttribute]
	public int Duration { get; private set; }

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
			{
				base.GetType()
			});
		return null;
	}

	/// <summary>
	/// The cast after the type test cannot fail. Initiators that are not colonized systems get a
	/// warning and null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[0]);
			return null;
		}
		EntityAction entityAction = new TimedSystemTraitorsAction(entityActionID, this, (ColonizedStarSystem)initiator);
		return entityAction;
	}
}
