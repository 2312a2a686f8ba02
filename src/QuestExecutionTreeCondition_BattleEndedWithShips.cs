/*
 * Tests, on a battle-ended event, whether the event empire's group holds at least a minimum number
 * of ships that pass optional hull, role, size and module filters. Serialized arguments carry only
 * variable names; Initialize binds each present one to its quest variable, and Execute reads their
 * values on each event. A present Empire argument limits the test to that empire, and another
 * empire's event keeps the node Running. CheckShipData applies the filters to one ship, and an
 * absent or empty filter matches every ship.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

/// <summary>
/// Version 3 matches the highest version branch in SerializeElements, so data saved at an older
/// version skips the elements added after it.
/// </summary>
[SerializationVersion(3u)]
public class QuestExecutionTreeCondition_BattleEndedWithShips : QuestExecutionTreeCondition
{
	/// <summary>
	/// Optional; when absent, Execute requires one matching ship.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
	public QuestInputArgument HullName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
	[DefaultValue(null)]
	public QuestInputArgument RoleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SizeName")]
	[DefaultValue(null)]
	public QuestInputArgument SizeName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	[DefaultValue(null)]
	public QuestInputArgument ModuleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	[DefaultValue(null)]
	public QuestInputArgument Empire { get; set; }
		
	public QuestExecutionTreeCondition_BattleEndedWithShips()
		: base()
	{
	}
	/// <summary>
	/// MinimumAmount, HullName and ModuleName are read at every version, RoleName from version 1,
	/// Empire from 2 and SizeName from 3; on older data, each later element keeps the value it
	/// already had.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", MinimumAmount);
		HullName = serializer.SerializeElement<QuestInputArgument>("HullName", HullName);
		ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", ModuleName);

		uint version = versionProvider.GetVersionNumber();

		if (version >= 1)
		{
			RoleName = serializer.SerializeElement<QuestInputArgument>("RoleName", RoleName);
		}

		if (version >= 2)
		{
			Empire = serializer.SerializeElement<QuestInputArgument>("Empire", Empire);
		}

		if (version >= 3)
		{
			SizeName = serializer.SerializeElement<QuestInputArgument>("SizeName", SizeName);
		}
	}

	/// <summary>
	/// Every argument is optional: a null one stays null and means no filter, while a present one
	/// is rebound to its variable and must be valid, or initialization fails at the first invalid
	/// one.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}

		if (HullName != null)
		{
			HullName = new QuestInputArgument(HullName.VarName, context.RetrieveQuestVariableByName(HullName.VarName));
			if (!HullName.IsValid) return false;
		}

		if (RoleName != null)
		{
			RoleName = new QuestInputArgument(RoleName.VarName, context.RetrieveQuestVariableByName(RoleName.VarName));
			if (!RoleName.IsValid) return false;
		}

		if (SizeName != null)
		{
			SizeName = new QuestInputArgument(SizeName.VarName, context.RetrieveQuestVariableByName(SizeName.VarName));
			if (!SizeName.IsValid) return false;
		}

		if (ModuleName != null)
		{
			ModuleName = new QuestInputArgument(ModuleName.VarName, context.RetrieveQuestVariableByName(ModuleName.VarName));
			if (!ModuleName.IsValid) return false;
		}

		if (MinimumAmount != null)
		{
			MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
			if (!MinimumAmount.IsValid) return false;
		}

		if (Empire != null)
		{
			Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
			if (!Empire.IsValid) return false;
		}

		return true;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// The node expects to sit under a battle-ended decorator; any other event is logged and
		// fails.
		EventBattleEnded battleEvent = e as EventBattleEnded;
		if (battleEvent == null)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node is not linked to a Decorator_BattleEnded. It should be.", new object[]
			{
				context.QuestDefinition.Name,
				GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}

		Empire eventEmpire = battleEvent.Empire as Empire;

		if (Empire != null)
		{
			Empire inputEmpire;

			// A failed read is logged, and the comparison below still runs with whatever the out
			// parameter holds.
			if (!Empire.TryGetValue<Empire>(out inputEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input empire !", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}

			// An event for a different empire is no verdict, so the node stays Running and waits
			// for the next battle.
			if (inputEmpire != eventEmpire)
			{
				return QuestExecutionState.Running;
			}
		}
		Encounter encounter = battleEvent.Encounter;
		// Which side's ships are counted follows battleEvent.Empire: the group is that empire's
		// contender's group.
		EncounterContender playerContender = encounter.GetContenderByEmpireIndex(battleEvent.Empire.Index);
		EncounterGroup group = playerContender.Group;
		int minimumAmount;
		if (MinimumAmount != null)
		{
			if (!MinimumAmount.TryGetValue<int>(out minimumAmount))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}
		}
		else
		{
			// With no MinimumAmount argument, one matching ship is enough.
			minimumAmount = 1;
		}

		// The `as` cast gives null when the event's empire isn't an Empire; then no ships are
		// counted and the node fails.
		if (eventEmpire != null)
		{
			// An empty name means no filter in CheckShipData; a filter whose value can't be read
			// as a string is logged and stays empty, so it then matches every ship.
			StaticString hullName = StaticString.Empty;
			StaticString roleName = StaticString.Empty;
			StaticString moduleName = StaticString.Empty;
			StaticString sizeName = StaticString.Empty;

			if (HullName != null)
			{
				String tempHullName = null;
				if (!HullName.TryGetValue<string>(out tempHullName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hull name !", new object[]
				    {
					    context.QuestDefinition.Name,
					    GetType().ToString()
				    });
				}
				else
				{
					hullName = tempHullName;
				}
			}

			if (RoleName != null)
			{
				String tempRoleName = null;
				if (!RoleName.TryGetValue<string>(out tempRoleName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid role name !", new object[]
				    {
					    context.QuestDefinition.Name,
					    GetType().ToString()
				    });
				}
				else
				{
					roleName = tempRoleName;
				}
			}

			if (ModuleName != null)
			{
				String tempModuleName = null;
				if (!ModuleName.TryGetValue<string>(out tempModuleName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
				    {
					    context.QuestDefinition.Name,
					    GetType().ToString()
				    });
				}
				else
				{
					moduleName = tempModuleName;
				}
			}

			if (SizeName != null)
			{
				String tempSizeName = null;
				if (!SizeName.TryGetValue<string>(out tempSizeName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid size name !", new object[]
				    {
					    context.QuestDefinition.Name,
					    GetType().ToString()
				    });
				}
				else
				{
					sizeName = tempSizeName;
				}
			}

			int validateShips = 0;

			//Checking simple encounter
			if (battleEvent.Encounter.IsSimpleEncounter)
			{
				// A simple encounter counts the group's initial ship setups, while other
				// encounters count its encounter ships; both reach CheckShipData as
				// IEncounterShipRequestedData.
				List<EncounterShipSetup> initialSetupShipSetups = group.GetInitialSetupShipSetups();
				for (int idx = 0; idx < initialSetupShipSetups.Count; idx++)
				{
					if (CheckShipData(initialSetupShipSetups[idx], hullName, roleName, moduleName, sizeName))
					{
						validateShips++;
					}
				}
			}
			else
			{
				foreach (EncounterShip encounterShip in group.GetEncounterShips())
				{
					if (CheckShipData(encounterShip, hullName, roleName, moduleName, sizeName))
					{
						validateShips++;
					}
				}
			}
			// Example: minimumAmount 2 and three ships, two matching the hull filter, give
			// validateShips 2 and Success; one match gives Failure.
			if (validateShips >= minimumAmount)
				return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	}

	/// <summary>
	/// Passes a ship only if it meets every filter given; any named filter fails a ship with no
	/// design, and with all four names empty every ship passes.
	/// </summary>
	private bool CheckShipData(IEncounterShipRequestedData shipData, StaticString hullName, StaticString roleName, StaticString moduleName, StaticString sizeName)
	{
		if (!StaticString.IsNullOrEmpty(hullName))
		{
			if (shipData.ShipDesign == null) return false;

			if (!shipData.ShipDesign.Hull.Name.Equals(hullName)) return false;
		}

		if (!StaticString.IsNullOrEmpty(roleName))
		{
			if (shipData.ShipDesign == null) return false;

			if (!shipData.ShipDesign.Role.Name.Equals(roleName)) return false;
		}

		if (!StaticString.IsNullOrEmpty(sizeName))
		{
			if (shipData.ShipDesign == null) return false;

			if (!shipData.ShipDesign.Hull.Size.Equals(sizeName)) return false;
		}

		if (!StaticString.IsNullOrEmpty(moduleName))
		{
			if (shipData.ShipDesign == null) return false;

			bool foundModule = false;

			// The module filter passes once any slot holds a module of that name; empty slots are
			// skipped.
			for (int i = 0; i < shipData.ShipDesign.Layout.Slots.Count; i++)
			{
				Slot slot = shipData.ShipDesign.Layout.Slots[i];

				if (slot.ModuleDefinition != null && slot.ModuleDefinition.Name.Equals(moduleName))
				{
					foundModule = true;
					break;
				}
			}

			if (!foundModule) return false;
		}

		return true;
	}
}
