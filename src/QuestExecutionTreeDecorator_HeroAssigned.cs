/*
 * Succeeds when a hero-assignment event passes every configured filter. The filters check for a
 * specific hero, a hero definition name, a location in an entity list or among entities looked up
 * by GUID, and a minimum level. Initialize binds each supplied argument to its quest variable by
 * name, and it must run before Execute reads them. Execute tests the filters in order and returns
 * Running at the first one that rejects the event, so the node waits for a later assignment. On
 * success it publishes the hero, the hero's GUID and the assignment target, split by whether that
 * target is a fleet or a colonized star system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

[SerializationVersion(3u)]
public class QuestExecutionTreeDecorator_HeroAssigned : QuestExecutionTreeDecorator_EmpireEvent<EventHeroAssigned>
{
	public QuestExecutionTreeDecorator_HeroAssigned()
	{
	}
	/// <summary>
	/// Every input below is optional, and a null input disables its filter.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hero")]
	[DefaultValue(null)]
	public QuestInputArgument TargetHero { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroName")]
	[DefaultValue(null)]
	public QuestInputArgument TargetHeroName { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Locations")]
	[DefaultValue(null)]
	public QuestInputArgument TargetLocations { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_LocationGUIDs")]
	[DefaultValue(null)]
	public QuestInputArgument TargetLocationGUIDs { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Hero")]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHero { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_HeroGUID")]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHeroGUID { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Fleet")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputFleet { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem { get; set; }
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetHero = serializer.SerializeElement<QuestInputArgument>("TargetHero", this.TargetHero);
		this.TargetHeroName = serializer.SerializeElement<QuestInputArgument>("TargetHeroName", this.TargetHeroName);
		// The element name "TargetLocation" differs from the "Input_Locations" name used for XML.
		this.TargetLocations = serializer.SerializeElement<QuestInputArgument>("TargetLocation", this.TargetLocations);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.OuputHero = serializer.SerializeElement<QuestOutputArgument>("OuputHero", this.OuputHero);
		this.OuputHeroGUID = serializer.SerializeElement<QuestOutputArgument>("OuputHeroGUID", this.OuputHeroGUID);
		// Newer elements are read only when the data's version reaches the version that added them
		// (1, 2 and 3). Older saves load without them, and those properties keep their current
		// values.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.TargetLocationGUIDs = serializer.SerializeElement<QuestInputArgument>("TargetLocationGUIDs", this.TargetLocationGUIDs);
		}
		if (versionNumber >= 2u)
		{
			this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
		}
		if (versionNumber >= 3u)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Each supplied argument is rebuilt around the quest variable of the same name. The first
		// argument that cannot be resolved fails initialization.
		if (this.TargetHero != null)
		{
			this.TargetHero = new QuestInputArgument(this.TargetHero.VarName, context.RetrieveQuestVariableByName(this.TargetHero.VarName));
			if (!this.TargetHero.IsValid)
			{
				return false;
			}
		}
		if (this.TargetHeroName != null)
		{
			this.TargetHeroName = new QuestInputArgument(this.TargetHeroName.VarName, context.RetrieveQuestVariableByName(this.TargetHeroName.VarName));
			if (!this.TargetHeroName.IsValid)
			{
				return false;
			}
		}
		if (this.TargetLocations != null)
		{
			this.TargetLocations = new QuestInputArgument(this.TargetLocations.VarName, context.RetrieveQuestVariableByName(this.TargetLocations.VarName));
			if (!this.TargetLocations.IsValid)
			{
				return false;
			}
		}
		if (this.TargetLocationGUIDs != null)
		{
			this.TargetLocationGUIDs = new QuestInputArgument(this.TargetLocationGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetLocationGUIDs.VarName));
			if (!this.TargetLocationGUIDs.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumLevel != null)
		{
			this.MinimumLevel = new QuestInputArgument(this.MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
			if (!this.MinimumLevel.IsValid)
			{
				return false;
			}
		}
		if (this.OuputHero != null)
		{
			this.OuputHero = new QuestOutputArgument(this.OuputHero.VarName, context.RetrieveQuestVariableByName(this.OuputHero.VarName));
			if (!this.OuputHero.IsValid)
			{
				return false;
			}
		}
		if (this.OuputHeroGUID != null)
		{
			this.OuputHeroGUID = new QuestOutputArgument(this.OuputHeroGUID.VarName, context.RetrieveQuestVariableByName(this.OuputHeroGUID.VarName));
			if (!this.OuputHeroGUID.IsValid)
			{
				return false;
			}
		}
		if (this.OutputFleet != null)
		{
			this.OutputFleet = new QuestOutputArgument(this.OutputFleet.VarName, context.RetrieveQuestVariableByName(this.OutputFleet.VarName));
			if (!this.OutputFleet.IsValid)
			{
				return false;
			}
		}
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHeroAssigned e)
	{
		Hero hero = e.Hero;
		// Every filter below compares against this hero, which is asserted to be non-null.
		Game.AssertNotNull(hero);
		if (this.TargetHero != null)
		{
			Hero hero2 = null;
			// If the read fails, hero2 stays null and cannot equal the non-null event hero. The
			// node then keeps running instead of failing.
			if (!this.TargetHero.TryGetValue<Hero>(out hero2))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (hero2 != hero)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetHeroName != null)
		{
			string targetHeroName = null;
			// If the name cannot be read, targetHeroName stays null and no hero name matches it, so the node
			// keeps running.
			if (!this.TargetHeroName.TryGetValue<string>(out targetHeroName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (hero.Definition.Name != targetHeroName)
			{
				return QuestExecutionState.Running;
			}
		}
		// An unreadable location list is logged and the node keeps running. No input error in this
		// method returns Failure.
		if (this.TargetLocations != null)
		{
			IEnumerable<IGameEntity> enumerable;
			if (!this.TargetLocations.TryGetEnumerableValue<IGameEntity>(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Locations !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			bool isAtTargetLocation = false;
			// Entries are compared by reference with the event's assignment target, and the first
			// equal entry ends the scan.
			using (IEnumerator<IGameEntity> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current == e.HeroAssignation)
					{
						isAtTargetLocation = true;
						break;
					}
				}
			}
			if (!isAtTargetLocation)
			{
				return QuestExecutionState.Running;
			}
		}
		// This filter is an alternative to Input_Locations that names its targets by GUID. If both
		// filters are supplied, both must pass.
		if (this.TargetLocationGUIDs != null)
		{
			IEnumerable<ulong> enumerable2;
			if (!this.TargetLocationGUIDs.TryGetEnumerableValue<ulong>(out enumerable2))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_LocationGUIDs !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			bool isAtTargetLocationGUID = false;
			// Each GUID is resolved through the entity repository, and GUIDs that are not found
			// are skipped. Without the service no location can match, so the node keeps running.
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			if (service != null)
			{
				foreach (ulong index in enumerable2)
				{
					IGameEntity gameEntity;
					if (service.TryGetValue(index, out gameEntity) && gameEntity == e.HeroAssignation)
					{
						isAtTargetLocationGUID = true;
						break;
					}
				}
			}
			if (!isAtTargetLocationGUID)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.MinimumLevel != null)
		{
			int minimumLevel = 0;
			// If the level cannot be read, minimumLevel stays 0 and every hero passes this check.
			if (!this.MinimumLevel.TryGetValue<int>(out minimumLevel))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// A hero exactly at the minimum passes. For example, a minimum of 3 admits heroes of
			// level 3 and above, while a level-2 hero keeps the node running.
			if (hero.Level < minimumLevel)
			{
				return QuestExecutionState.Running;
			}
		}
		// Outputs are written only after every filter has passed, so an event that a filter
		// rejects leaves them unchanged.
		if (this.OuputHero != null && this.OuputHero.IsValid)
		{
			this.OuputHero.OutputVariable.Object = hero;
		}
		if (this.OuputHeroGUID != null && this.OuputHeroGUID.IsValid)
		{
			// The GUID is stored as a ulong in the output variable.
			this.OuputHeroGUID.OutputVariable.Object = (ulong)hero.GUID;
		}
		if (this.OutputFleet != null && this.OutputFleet.IsValid)
		{
			// Each typed output receives QuestVariable.Null when the target is of the other kind,
			// so the value left by an earlier success is overwritten.
			if (e.HeroAssignation is Fleet)
			{
				this.OutputFleet.OutputVariable.Object = e.HeroAssignation;
			}
			else
			{
				this.OutputFleet.OutputVariable.Object = QuestVariable.Null;
			}
		}
		if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
		{
			if (e.HeroAssignation is ColonizedStarSystem)
			{
				this.OutputColonizedStarSystem.OutputVariable.Object = e.HeroAssignation;
			}
			else
			{
				this.OutputColonizedStarSystem.OutputVariable.Object = QuestVariable.Null;
			}
		}
		return QuestExecutionState.Success;
	}
}
