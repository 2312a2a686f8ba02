/*
 * On a battle-ended event, succeeds once any fleet whose GUID is in a quest variable list is found
 * destroyed, and otherwise stays Running. Initialize binds the FleetGUIDs argument to its
 * variable. Simple encounters are judged from their initial setup and the game entity repository,
 * and other encounters from the status of each active contender's garrison ships.
 */
using System.Xml.Serialization;

using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class QuestExecutionTreeCondition_BattleEnded_FleetDestroyed : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
	public QuestInputArgument FleetGUIDs { get; set; }

	public QuestExecutionTreeCondition_BattleEnded_FleetDestroyed()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// Stored under the element name FleetGUID.
		FleetGUIDs = serializer.SerializeElement<QuestInputArgument>("FleetGUID", FleetGUIDs);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}

		// FleetGUIDs is dereferenced without a null check, so the element must be present.
		FleetGUIDs = new QuestInputArgument(FleetGUIDs.VarName, context.RetrieveQuestVariableByName(FleetGUIDs.VarName));

		return FleetGUIDs.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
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

		System.Collections.Generic.IEnumerable<ulong> fleetGUIDs;
		// An unreadable list is logged, and the node then stays Running rather than failing.
		if (!FleetGUIDs.TryGetEnumerableValue<ulong>(out fleetGUIDs))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUIDs.", new object[]
			{
				context.QuestDefinition.Name,
				GetType().ToString()
			});
		}
		else
		{
			if (battleEvent.Encounter.IsSimpleEncounter)
			{
				// Without the repository service nothing is checked, and the node stays Running.
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService != null)
				{
					for (int idx = 0; idx < battleEvent.Encounter.Groups.Length; idx++)
					{
						EncounterGroup initialGroup = battleEvent.Encounter.Groups[idx];
						for (int idx2 = 0; idx2 < initialGroup.InitialSetup.ContenderSetups.Count; idx2++)
						{
							EncounterContenderSetup contender = initialGroup.InitialSetup.ContenderSetups[idx2];
							if (contender.GarrisonSetups != null)
							{
								for (int idx3 = 0; idx3 < contender.GarrisonSetups.Count; idx3++)
								{
									EncounterGarrisonSetup garrison = contender.GarrisonSetups[idx3];
									bool validate = false;
									foreach (ulong fleetGUID in fleetGUIDs)
									{
										if (fleetGUID == garrison.GarrisonGUID)
										{
											validate = true;
											break;
										}
									}

									if (validate)
									{
										bool destroyed = true;
										// A ship counts as alive only if the repository still
										// holds it and it isn't disposed; a ship missing from the
										// repository counts as destroyed, and a garrison with no
										// ships counts as destroyed.
										foreach (IEncounterShipRequestedData shipRequested in garrison.ShipsData)
										{
											Ship ship = null;
											if (gameEntityRepositoryService.TryGetValue<Ship>(shipRequested.ShipGUID, out ship) && !ship.Disposed)
											{
												destroyed = false;
											}
										}
										if (destroyed)
										{
											return QuestExecutionState.Success;
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// Only active contenders are searched, and a garrison counts as destroyed when
				// none of its ships has status Alive.
				System.Collections.Generic.IEnumerable<EncounterContender> activeContenders = battleEvent.Encounter.GetActiveContenders();
				foreach (var contender in activeContenders)
				{
					for (int idx = 0; idx < contender.Garrisons.Length; idx++)
					{
						EncounterGarrison fleet = contender.Garrisons[idx];
						bool validate = false;
						foreach (ulong fleetGUID in fleetGUIDs)
						{
							if (fleetGUID == fleet.GarrisonGUID)
							{
								validate = true;
								break;
							}
						}
						if (validate)
						{
							bool destroyed = true;
							foreach (IEncounterShipRequestedData shipRequested in fleet.ShipsData)
							{
								if (shipRequested.Status == EncounterEntityStatus.Alive)
								{
									destroyed = false;
									break;
								}
							}
							if (destroyed)
							{
								return QuestExecutionState.Success;
							}
						}
					}
				}
			}
		}
		// No listed fleet was found destroyed, so the node waits for a later event.
		return QuestExecutionState.Running;
	}
}
