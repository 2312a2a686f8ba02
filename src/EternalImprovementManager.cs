/*
 * Keeps a list of eternal star system improvements for each star system, keyed by the GUID of the
 * system's node. An improvement is filed under a node only when its Context is a
 * ColonizedStarSystem. Registration is published as IEternalImprovementManagementService while the
 * manager is bound. The map is saved and loaded as one element, and it is emptied on release.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class EternalImprovementManager : GameAncillary, IEternalImprovementManagementService, IService
{
	/// <summary>
	/// A node's list is created the first time an improvement is registered for it. The list stays
	/// in the map, possibly empty, after its last entry is unregistered.
	/// </summary>
	private Dictionary<GameEntityGUID, List<StarSystemImprovement>> eternalImprovementByStarSystem = new Dictionary<GameEntityGUID, List<StarSystemImprovement>>();

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The serializer's result is assigned back, so on load the whole map is replaced by the
		// stored one.
		eternalImprovementByStarSystem = serializer.SerializeElement<GameEntityGUID, List<StarSystemImprovement>>("ImmortalsByStarSystem", eternalImprovementByStarSystem);
	}

	public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices();
		serviceContainer.AddService<IEternalImprovementManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IEternalImprovementManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public void RegisterEternalImprovement(StarSystemImprovement eternalImprovement)
	{
		List<StarSystemImprovement> value = null;
		if (!(eternalImprovement.Context is ColonizedStarSystem colonizedStarSystem))
		{
			global::Game.LogWarning("Ignoring Eternal registering. Invalid Context. Expected ColonizedStarSystem. Got a {0}", eternalImprovement.Context.GetType());
			return;
		}
		ColonizedStarSystem colonizedStarSystem2 = colonizedStarSystem;
		StarSystemNode node = colonizedStarSystem2.Node;
		// No duplicate check: registering the same improvement twice stores it twice.
		if (!eternalImprovementByStarSystem.TryGetValue(node.GUID, out value))
		{
			value = new List<StarSystemImprovement>();
			eternalImprovementByStarSystem.Add(node.GUID, value);
		}
		value.Add(eternalImprovement);
	}

	public void UnregisterEternalImprovement(StarSystemImprovement eternalImprovement)
	{
		List<StarSystemImprovement> value = null;
		if (eternalImprovement.Context is ColonizedStarSystem colonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem2 = colonizedStarSystem;
			StarSystemNode node = colonizedStarSystem2.Node;
			if (eternalImprovementByStarSystem.TryGetValue(node.GUID, out value))
			{
				// Matches by Name, not by reference, and removes only the first match. Example:
				// with two entries of the same name, one unregister leaves one of them.
				for (int i = 0; i < value.Count; i++)
				{
					if (value[i].Name == eternalImprovement.Name)
					{
						value.RemoveAt(i);
						return;
					}
				}
			}
		}
		// Reached when the context is not a ColonizedStarSystem, the node has no list, or no entry
		// has a matching name.
		global::Game.LogWarning("Ignoring {0} unregistration (could not be found or invalid context)", eternalImprovement);
	}

	public System.Collections.Generic.IEnumerable<StarSystemImprovement> GetEternalImprovements(StarSystemNode node)
	{
		List<StarSystemImprovement> improvementList = null;
		if (eternalImprovementByStarSystem.TryGetValue(node.GUID, out improvementList))
		{
			// Indexing reads Count on every step, so a list changed between yields does not throw;
			// the enumeration follows the list's current length.
			int i = 0;
			while (i < improvementList.Count)
			{
				yield return improvementList[i];
				i++;
			}
		}
	}

	public bool IsMarketplaceBuiltOnSystem(StarSystemNode systemNode)
	{
		List<StarSystemImprovement> value = null;
		if (eternalImprovementByStarSystem.TryGetValue(systemNode.GUID, out value))
		{
			// Matches on the definition name string, not on the improvement's own Name.
			if (Enumerable.Any(value, (StarSystemImprovement eternal) => eternal.StarSystemImprovementDefinition.Name == "StarSystemImprovementWonder3"))
			{
				return true;
			}
		}
		return false;
	}

	protected override void Releasing()
	{
		base.Releasing();
		eternalImprovementByStarSystem.Clear();
	}
}
