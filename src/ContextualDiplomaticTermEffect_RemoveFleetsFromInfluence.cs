/*
 * Moves the choosing empire's fleets out of space influenced by the other empire. A fleet is moved
 * only if it is manual, is not privateering, is exposed to the other empire, and is not already on
 * one of its own star systems. Destinations are tried in order: the nearest own colonized system,
 * then a breadth-first search for a visible node outside the other empire's influence, then the
 * home system. The description warns the local player about privateer and invisible fleets.
 * IsValid blocks the term while any qualifying fleet is in an encounter. The search queue, visited
 * list and prerequisite context are instance scratch state, reused for each fleet and cleared
 * after use.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ContextualDiplomaticTermEffect_RemoveFleetsFromInfluence : ContextualDiplomaticTermEffect, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceEffectTitle");

	private StaticString effectPrivateer = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluencePrivateer");

	private StaticString effectInvisible = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceInvisible");

	private StaticString effectDetectedInvisible = new StaticString("%ContextualDiplomacyRemoveFleetsFromInfluenceInvisibleDetectedSuffix");

	/// <summary>
	/// Breadth-first frontier for the destination search, emptied after each fleet.
	/// </summary>
	private Queue<GameNode> gameNodeQueue = new Queue<GameNode>();

	/// <summary>
	/// Node positions already queued during one search, so each node is expanded at most once.
	/// </summary>
	private List<NodePosition> testedGameNodes = new List<NodePosition>();

	/// <summary>
	/// Reused for each fleet, with its simulation object and interpreter context reset before every
	/// check.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; private set; }

	/// <summary>
	/// Exposes the XML-loaded prerequisites, which ApplyEffect checks against each fleet.
	/// </summary>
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
		DepartmentOfDefense defenseDepartment = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(defenseDepartment);
		DepartmentOfTheInterior interiorDepartment = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(interiorDepartment);
		bool hasPrivateerFleet = false;
		bool hasInvisibleFleet = false;
		bool hasDetectedInvisibleFleet = false;
		// Only manual fleets inside a system influenced by otherEmpire count. A privateering fleet
		// is never also counted as invisible.
		for (int i = 0; i < defenseDepartment.Fleets.Count; i++)
		{
			Fleet fleet = defenseDepartment.Fleets[i];
			if (!fleet.IsAutomated)
			{
				ColonizedStarSystem systemWhichInfluences = defenseDepartment.Fleets[i].SystemWhichInfluences;
				if (systemWhichInfluences != null && systemWhichInfluences.Empire == otherEmpire)
				{
					if (fleet.IsPrivateering)
					{
						hasPrivateerFleet = true;
					}
					else if (fleet.IsInvisible)
					{
						hasInvisibleFleet = true;
						// An invisible fleet counts as detected once otherEmpire's visibility of
						// it reaches at least the Exposed layer.
						if (fleet.Visibility[otherEmpire] >= EntityVisibility.Layer.Exposed)
						{
							hasDetectedInvisibleFleet = true;
						}
					}
				}
			}
		}
		string effectDescriptionText = AgeLocalizer.Instance.LocalizeString(effectDescription);
		// When the local player is the chooser, both the privateer and invisible notes can appear.
		// Any other viewer sees only the detected-invisible note, so fleets that otherEmpire has
		// not exposed go unmentioned.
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
		DepartmentOfDefense defenseDepartment = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(defenseDepartment);
		DepartmentOfTheInterior interiorDepartment = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(interiorDepartment);
		DepartmentOfLabour labourDepartment = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(labourDepartment);
		IPositioningService service = global::Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
		Game.AssertNotNull(service);
		for (int i = 0; i < defenseDepartment.Fleets.Count; i++)
		{
			Fleet fleet = defenseDepartment.Fleets[i];
			// Unlike the description, invisible fleets that otherEmpire has not exposed are left
			// where they are.
			if (!fleet.IsAutomated && !fleet.IsPrivateering && fleet.Visibility[otherEmpire] >= EntityVisibility.Layer.Exposed)
			{
				GameNode fleetNode = fleet.GetGameNode();
				// Fleets on a node tied to a minigame objective are never moved.
				if (fleetNode != null && fleetNode.RelatedMinigameObjectives.Count > 0)
				{
					continue;
				}
				// A fleet in an encounter is only logged and stays put. IsValid refuses the term
				// in this case beforehand.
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
					// A fleet whose next node is one of the choosing empire's own star systems
					// stays.
					if (interiorDepartment.GetStarSystem(fleet.Position.NextValidNodePosition) != null)
					{
						continue;
					}
					// Prerequisites are evaluated with the fleet's simulation object registered as
					// the interpreter context.
					prerequisiteContext.SimulationObject = fleet.SimulationObject;
					prerequisiteContext.InterpreterContext.Clear();
					prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, fleet.SimulationObject);
					if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this, this))
					{
						continue;
					}
					NodePosition nextValidNodePosition = NodePosition.Invalid;
					// Picks the closest own colonized system by straight-line galaxy distance.
					// With systems at distances 12 and 7, the one at 7 wins. The node search below
					// runs only when the empire has no colonized system.
					if (interiorDepartment.ColonizedStarSystems.Count > 0)
					{
						float nearestDistance = float.MaxValue;
						for (int j = 0; j < interiorDepartment.ColonizedStarSystems.Count; j++)
						{
							ColonizedStarSystem colonizedStarSystem = interiorDepartment.ColonizedStarSystems[j];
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
						// Breadth-first search from the fleet's next node over neighbours
						// reachable for the choosing empire. It skips tested nodes, invisible
						// nodes and nodes below the Visible layer. The first neighbour not
						// influenced by otherEmpire is taken, and the start node itself is never
						// chosen.
						GameNode searchStartNode = service.GetGameNode(fleet.Position.NextValidNodePosition);
						gameNodeQueue.Enqueue(searchStartNode);
						testedGameNodes.Add(searchStartNode.NodePosition);
						while (!nextValidNodePosition.IsValid && gameNodeQueue.Count > 0)
						{
							GameNode searchedNode = gameNodeQueue.Dequeue();
							IEnumerable<GameNode> neighbours = searchedNode.GetNeighbours(empireWithChoice);
							foreach (GameNode neighbourNode in neighbours)
							{
								if (testedGameNodes.Contains(neighbourNode.NodePosition) || neighbourNode.Visibility.IsInvisible(empireWithChoice) || neighbourNode.Visibility[empireWithChoice] < EntityVisibility.Layer.Visible)
								{
									continue;
								}
								if (neighbourNode.SystemWhichInfluences == null || neighbourNode.SystemWhichInfluences.Empire != otherEmpire)
								{
									nextValidNodePosition = neighbourNode.NodePosition;
									// Leaves the neighbour loop; the while condition then ends the
									// search.
									break;
								}
								gameNodeQueue.Enqueue(neighbourNode);
								testedGameNodes.Add(neighbourNode.NodePosition);
							}
						}
						// Scratch state is emptied so the next fleet's search starts fresh.
						gameNodeQueue.Clear();
						testedGameNodes.Clear();
					}
					// Last resort is the home system, when there is one. If it is absent the fleet
					// is logged and skipped.
					if (!nextValidNodePosition.IsValid && interiorDepartment.HomeSystemNode != null)
					{
						nextValidNodePosition = interiorDepartment.HomeSystemNode.NodePosition;
					}
					if (!nextValidNodePosition.IsValid)
					{
						Game.LogWarning("Failed to find a destination for {0}. It will not be moved.", fleet);
						continue;
					}
					Game.AssertNotNull(nextValidNodePosition);
					// The fleet's own pending actions are cancelled first, and the fleet is
					// checked for destruction before it is teleported.
					labourDepartment.ClientCancelActions((EntityAction match) => match.Initiator == fleet);
					if (!fleet.IsDestroyed)
					{
						fleet.Teleport(nextValidNodePosition);
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the same fleet filter as ApplyEffect, without the minigame or prerequisite checks.
	/// It fails with OneOrMoreFleetsAreInEncounter at the first qualifying fleet that is in an
	/// encounter.
	/// </summary>
	public override bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
	{
		if (!base.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
		{
			return false;
		}
		DepartmentOfDefense defenseDepartment = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(defenseDepartment);
		DepartmentOfTheInterior interiorDepartment = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(interiorDepartment);
		for (int i = 0; i < defenseDepartment.Fleets.Count; i++)
		{
			Fleet fleet = defenseDepartment.Fleets[i];
			if (fleet.IsAutomated || fleet.IsPrivateering || fleet.Visibility[otherEmpire] < EntityVisibility.Layer.Exposed)
			{
				continue;
			}
			ColonizedStarSystem systemWhichInfluences = defenseDepartment.Fleets[i].SystemWhichInfluences;
			if (systemWhichInfluences != null && systemWhichInfluences.Empire == otherEmpire && interiorDepartment.GetStarSystem(fleet.Position.NextValidNodePosition) == null)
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
