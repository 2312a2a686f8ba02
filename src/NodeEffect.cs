/*
 * Applies the simulation descriptors of a definition to the fleets docked at a set of target
 * nodes, and keeps them in step as fleets dock and leave by handling each node's docked-entities
 * change event. The constructor takes live nodes and records their GUIDs. Deserialization restores
 * only the definition, GUID and target GUIDs, so Load must run before Apply or UnApply walk
 * Targets. Apply adds descriptors and subscribes, UnApply removes them and unsubscribes, and
 * Release drops the definition and target references.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class NodeEffect : ISerializable, IGameEntity
{
	public NodeEffect(GameEntityGUID gameEntityGUID, NodeEffectDefinition nodeEffectDefinition, GameNode[] targets)
	{
		// Preconditions: a definition and a non-empty target array.
		Game.AssertNotNull(nodeEffectDefinition);
		Game.AssertNotNull(targets);
		Game.Assert(targets.Length > 0);
		GUID = gameEntityGUID;
		Definition = nodeEffectDefinition;
		Targets = targets;
		// TargetGUIDs runs parallel to Targets, index for index; it is what gets persisted, so
		// Load can rebuild Targets from it.
		TargetGUIDs = new GameEntityGUID[Targets.Length];
		for (int i = 0; i < Targets.Length; i++)
		{
			TargetGUIDs[i] = Targets[i].GUID;
		}
	}

	/// <summary>
	/// Used when deserializing; Targets stays null until Load runs.
	/// </summary>
	protected NodeEffect()
	{
	}

	public NodeEffectDefinition Definition { get; set; }

	public GameEntityGUID GUID { get; private set; }

	public GameNode[] Targets { get; private set; }

	private GameEntityGUID[] TargetGUIDs { get; set; }

	/// <summary>
	/// Nothing is written as attributes; all state goes through SerializeElements.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is written as a reference into the NodeEffectDefinition database; when
		// reading, the value this call returns replaces Definition.
		DatabaseElementSerializer<NodeEffectDefinition> serializableElement = new DatabaseElementSerializer<NodeEffectDefinition>(Definition, Databases.GetDatabase<NodeEffectDefinition>(false));
		Definition = serializer.SerializeElement<DatabaseElementSerializer<NodeEffectDefinition>>("Definition", serializableElement);
		GUID = serializer.SerializeElement<GameEntityGUID>("GUID", GUID);
		TargetGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetGUIDs", TargetGUIDs);
	}

	/// <summary>
	/// Needs TargetGUIDs set, either by the constructor or by SerializeElements. A GUID missing
	/// from the repository logs an error and leaves a null slot in Targets, which Apply and UnApply
	/// skip.
	/// </summary>
	public void Load()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		Game.AssertNotNull(TargetGUIDs);
		Targets = new GameNode[TargetGUIDs.Length];
		for (int i = 0; i < TargetGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = TargetGUIDs[i];
			if (!service.TryGetValue<GameNode>(gameEntityGUID, out Targets[i]))
			{
				Game.LogError("Could not find GameNode with GUID#{0} in repository", new object[]
				{
					gameEntityGUID
				});
			}
			else
			{
				// Later docking and undocking at this node will add or remove the descriptors.
				Targets[i].OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.NodeEffect_OnDockedEntitiesCollectionChanged);
			}
		}
	}

	/// <summary>
	/// For each resolved target, adds the descriptors to every fleet docked there now, then
	/// subscribes so later arrivals get them too.
	/// </summary>
	public void Apply()
	{
		for (int i = 0; i < Targets.Length; i++)
		{
			GameNode gameNode = Targets[i];
			if (gameNode != null)
			{
				this.ApplyOn(gameNode);
				gameNode.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.NodeEffect_OnDockedEntitiesCollectionChanged);
			}
		}
	}

	public void UnApply()
	{
		for (int i = 0; i < Targets.Length; i++)
		{
			GameNode gameNode = Targets[i];
			if (gameNode != null)
			{
				this.UnApplyOn(gameNode);
				// Removing a delegate built from the same instance method drops one matching
				// subscription.
				gameNode.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.NodeEffect_OnDockedEntitiesCollectionChanged);
			}
		}
	}

	public void Release()
	{
		Definition = null;
		Targets = null;
	}

	private void ApplyOn(GameNode node)
	{
		if (node == null)
		{
			return;
		}
		for (int i = 0; i < node.DockedEntities.Count; i++)
		{
			this.ApplyOn(node.DockedEntities[i]);
		}
	}

	private void UnApplyOn(GameNode node)
	{
		if (node == null)
		{
			return;
		}
		for (int i = 0; i < node.DockedEntities.Count; i++)
		{
			this.UnApplyOn(node.DockedEntities[i]);
		}
	}

	/// <summary>
	/// Adds each descriptor of the definition to the fleet, passing false for the second argument.
	/// </summary>
	private void ApplyOn(Fleet fleet)
	{
		for (int i = 0; i < Definition.Descriptors.Length; i++)
		{
			fleet.AddDescriptor(Definition.Descriptors[i], false);
		}
	}

	private void UnApplyOn(Fleet fleet)
	{
		for (int i = 0; i < Definition.Descriptors.Length; i++)
		{
			fleet.RemoveDescriptor(Definition.Descriptors[i]);
		}
	}

	/// <summary>
	/// Add applies the descriptors to the arriving element and Remove strips them from the leaving
	/// one. Any other action, such as Refresh, does nothing.
	/// </summary>
	private void NodeEffect_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case CollectionChangeAction.Add:
			// The element is cast with 'as', so an element that is not a Fleet arrives as null.
			this.ApplyOn(e.Element as Fleet);
			break;
		case CollectionChangeAction.Remove:
			this.UnApplyOn(e.Element as Fleet);
			break;
		}
	}
}
