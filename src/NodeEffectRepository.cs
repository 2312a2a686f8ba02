/*
 * Keeps the node effects in a dictionary keyed by GUID and offers itself as
 * INodeEffectRepositoryService once services are bound. Being stored and being applied go
 * together: an effect is applied only when it is first added, and it is unapplied and released
 * only when it is actually removed. Releasing undoes every stored effect the same way before
 * emptying the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The node effects in play, by GUID. A registered effect is applied to its nodes; an unregistered
/// one is taken off them and released.
/// </summary>
public class NodeEffectRepository : GameAncillary, INodeEffectRepositoryService
{
	private readonly Dictionary<GameEntityGUID, NodeEffect> nodeEffects = new Dictionary<GameEntityGUID, NodeEffect>();

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<INodeEffectRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<INodeEffectRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(NodeEffect nodeEffect)
	{
		// A null effect or a GUID that is already stored is ignored, so registering the same
		// effect twice does not apply it twice.
		if (nodeEffect == null || this.nodeEffects.ContainsKey(nodeEffect.GUID))
		{
			return;
		}
		this.nodeEffects.Add(nodeEffect.GUID, nodeEffect);
		nodeEffect.Apply();
	}

	public void Unregister(NodeEffect nodeEffect)
	{
		// Remove returns false for an unknown GUID, so an effect that was never registered is not
		// unapplied.
		if (nodeEffect == null || !this.nodeEffects.Remove(nodeEffect.GUID))
		{
			return;
		}
		nodeEffect.UnApply();
		nodeEffect.Release();
	}

	public bool TryGetValue(GameEntityGUID guid, out NodeEffect nodeEffect)
	{
		return this.nodeEffects.TryGetValue(guid, out nodeEffect);
	}

	/// <summary>
	/// Appends to the caller's list without clearing it first; the break adds each effect at most
	/// once, even if it targets the node several times.
	/// </summary>
	public void GetEffectsOnNode(GameEntityGUID nodeGUID, List<NodeEffect> nodeEffects)
	{
		foreach (NodeEffect nodeEffect in this.nodeEffects.Values)
		{
			for (int i = 0; i < nodeEffect.Targets.Length; i++)
			{
				if (nodeEffect.Targets[i] != null && nodeEffect.Targets[i].GUID == nodeGUID)
				{
					nodeEffects.Add(nodeEffect);
					break;
				}
			}
		}
	}

	protected override void Releasing()
	{
		foreach (NodeEffect nodeEffect in this.nodeEffects.Values)
		{
			nodeEffect.UnApply();
			nodeEffect.Release();
		}
		// The dictionary is cleared after the loop, because changing it during enumeration would
		// throw.
		this.nodeEffects.Clear();
		base.Releasing();
	}
}
