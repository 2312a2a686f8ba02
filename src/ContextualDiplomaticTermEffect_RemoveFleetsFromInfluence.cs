using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Moves the choosing empire's manual, non-privateer fleets that the other empire can see out of
/// that empire's influence area.
/// </summary>
public class ContextualDiplomaticTermEffect_RemoveFleetsFromInfluence : ContextualDiplomaticTermEffect, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceEffectTitle");

	private StaticString effectPrivateer = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluencePrivateer");

	private StaticString effectInvisible = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceInvisible");

	private StaticString effectDetectedInvisible = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceInvisibleDetectedSuffix");

	private Queue<GameNode> gameNodeQueue = new Queue<GameNode>();

	private List<NodePosition> testedGameNodes = new List<NodePosition>();

	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; private set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return XmlSerializablePrerequisites;
		}
	}

	[XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
	public MetaPrerequisite[] MetaPrerequisites { get; protected set; }

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		DepartmentOfDefense agency = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		DepartmentOfTheInterior agency2 = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency2);
		bool hasPrivateerFleet = false;
		bool hasInvisibleFleet = false;
		bool hasDetectedInvisibleFleet = false;
		for (int i = 0; i < agency.Fleets.Count; i++)
		{
			Fleet fleet = agency.Fleets[i];
			if (!fleet.IsAutomated)
			{
				ColonizedStarSystem systemWhichInfluences = agency.Fleets[i].SystemWhichInfluences;
				if (systemWhichInfluences != null && systemWhichInfluences.Empire == otherEmpire)
				{
					if (fleet.IsPrivateering)
					{
						hasPrivateerFleet = true;
					}
					else if (fleet.IsInvisible)
					{
						hasInvisibleFleet = true;
						// An invisible fleet counts as detected when the other empire's visibility
						// of it reaches Owned.
						if (fleet.Visibility[otherEmpire] >= EntityVisibility.Layer.Exposed)
						{
							hasDetectedInvisibleFleet = true;
						}
					}
				}
			}
		}
		string effectDescriptionText = AgeLocalizer.Instance.LocalizeString(effectDescription);
		// The player choosing sees every warning; the other side is told only about invisible
		// fleets it has detected.
		if (Gui.PlayerEmpire == empireWithChoice)
		{
			if (hasPrivateerFleet)
			{
				effectDescriptionText = effectDescriptionText + "\n\n" + AgeLocalizer.Instance.LocalizeString(effectPrivateer);
			}
			if (hasInvisibleFleet)
			{
				effectDescriptionText = effectDescriptionText + "\n\n" + AgeLocalizer.Instance.LocalizeString(effectInvisible);
				if (hasDetectedInvisibleFleet)
				{
					effectDescriptionText = effectDescriptionText + " " + AgeLocalizer.Instance.LocalizeString(effectDetectedInvisible);
				}
			}
		}
		else if (hasDetectedInvisibleFleet)
		{
			effectDescriptionText = effectDescriptionText + "\n\n" + AgeLocalizer.Instance.LocalizeString(effectInvisible) + " " + AgeLocalizer.Instance.LocalizeString(effectDetectedInvisible);
		}
		effectDescriptions.Add(effectDescriptionText);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfDefense agency = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		DepartmentOfTheInterior agency2 = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency2);
		DepartmentOfLabour agency3 = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(agency3);
		IPositioningService service = global::Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
		Game.AssertNotNull(service);
		for (int i = 0; i < agency.Fleets.Count; i++)
		{
			Fleet fleet = agency.Fleets[i];
			// The same filter as IsValid, so a fleet that blocks validation is also a fleet this
			// would try to move.
			if (!fleet.IsAutomated && !fleet.IsPrivateering && fleet.Visibility[otherEmpire] >= EntityVisibility.Layer.Exposed)
			{
				GameNode gameNode = fleet.GetGameNode();
				if (gameNode != null && gameNode.RelatedMinigameObjectives.Count > 0)
				{
					// Fleets on a node with minigame objectives stay in place.
					continue;
				}
				if (fleet.IsInEncounter)
				{
					Game.LogWarning("Failed to move {0}: Fleet is in encounter.", fleet);
				}
				else
				{
					if (fleet.SystemWhichInfluences == null || fleet.SystemWhichInfluences.Empire != otherEmpire)
					{
						continue;
					}
					if (!fleet.Position.NextValidNodePosition.IsValid)
					{
						Game.LogError("Failed to move {0}: position is not valid.", fleet);
						continue;
					}
					// A fleet sitting in one of the choosing empire's own systems stays put.
					if (agency2.GetStarSystem(fleet.Position.NextValidNodePosition) != null)
					{
						continue;
					}
					prerequisiteContext.SimulationObject = fleet.SimulationObject;
					prerequisiteContext.InterpreterContext.Clear();
					prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, fleet.SimulationObject);
					if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this, this))
					{
						continue;
					}
					NodePosition nextValidNodePosition = NodePosition.Invalid;
					// The nearest owned system is preferred by straight galaxy distance; the node
					// search below runs only when the empire has no systems.
					if (agency2.ColonizedStarSystems.Count > 0)
					{
						float nearestDistance = float.MaxValue;
						for (int j = 0; j < agency2.ColonizedStarSystems.Count; j++)
						{
							ColonizedStarSystem colonizedStarSystem = agency2.ColonizedStarSystems[j];
							float systemDistance = GalaxyPosition.Distance(fleet.GalaxyPosition, colonizedStarSystem.GalaxyPosition);
							if (systemDistance < nearestDistance)
							{
								nextValidNodePosition = colonizedStarSystem.NodePosition;
								nearestDistance = systemDistance;
							}
						}
					}
					if (!nextValidNodePosition.IsValid)
					{
						GameNode gameNode2 = service.GetGameNode(fleet.Position.NextValidNodePosition);
						gameNodeQueue.Enqueue(gameNode2);
						testedGameNodes.Add(gameNode2.NodePosition);
						// Breadth-first search over neighbours the choosing empire has revealed,
						// stopping at the first node outside the other empire's influence.
						while (!nextValidNodePosition.IsValid && gameNodeQueue.Count > 0)
						{
							GameNode gameNode3 = gameNodeQueue.Dequeue();
							IEnumerable<GameNode> neighbours = gameNode3.GetNeighbours(empireWithChoice);
							foreach (GameNode gameNode4 in neighbours)
							{
								if (testedGameNodes.Contains(gameNode4.NodePosition) || gameNode4.Visibility.IsInvisible(empireWithChoice) || gameNode4.Visibility[empireWithChoice] < EntityVisibility.Layer.Visible)
								{
									continue;
								}
								if (gameNode4.SystemWhichInfluences == null || gameNode4.SystemWhichInfluences.Empire != otherEmpire)
								{
									nextValidNodePosition = gameNode4.NodePosition;
									break;
								}
								gameNodeQueue.Enqueue(gameNode4);
								testedGameNodes.Add(gameNode4.NodePosition);
							}
						}
						// The queue and visited list are shared fields, so they are cleared before
						// the next fleet.
						gameNodeQueue.Clear();
						testedGameNodes.Clear();
					}
					// The home system node is the last fallback before the fleet is skipped.
					if (!nextValidNodePosition.IsValid && agency2.HomeSystemNode != null)
					{
						nextValidNodePosition = agency2.HomeSystemNode.NodePosition;
					}
					if (!nextValidNodePosition.IsValid)
					{
						Game.LogWarning("Failed to find a destination for {0}. It will not be moved.", fleet);
						continue;
					}
					Game.AssertNotNull(nextValidNodePosition);
					// Pending actions started by the fleet are cancelled before teleporting; the
					// fleet may be destroyed by this, hence the check.
					agency3.ClientCancelActions((EntityAction match) => match.Initiator == fleet);
					if (!fleet.IsDestroyed)
					{
						fleet.Teleport(nextValidNodePosition);
					}
				}
			}
		}
	}

	/// <summary>
	/// Fails when any fleet that would need moving is in an encounter, since such fleets cannot be
	/// moved.
	/// </summary>
	public override bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
	{
		if (!base.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
		{
			return false;
		}
		DepartmentOfDefense agency = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		DepartmentOfTheInterior agency2 = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency2);
		for (int i = 0; i < agency.Fleets.Count; i++)
		{
			Fleet fleet = agency.Fleets[i];
			if (fleet.IsAutomated || fleet.IsPrivateering || fleet.Visibility[otherEmpire] < EntityVisibility.Layer.Exposed)
			{
				continue;
			}
			ColonizedStarSystem systemWhichInfluences = agency.Fleets[i].SystemWhichInfluences;
			if (systemWhichInfluences != null && systemWhichInfluences.Empire == otherEmpire && agency2.GetStarSystem(fleet.Position.NextValidNodePosition) == null)
			{
				if (fleet.IsInEncounter)
				{
					FailureInfo.Add(FailureFlags.OneOrMoreFleetsAreInEncounter, failureInfos);
					return false;
				}
			}
		}
		return true;
	}
}
