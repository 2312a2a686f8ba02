/*
 * Holds the registered ground battles in a dictionary keyed by GUID, and mirrors each registration
 * into the game entity repository when that service is available. Register and Unregister each
 * raise GroundBattleRepositoryChange for one battle. ClearFinishedGroundBattles removes and
 * disposes every finished battle in one pass and raises only GroundBattleRepositoryCleared.
 * Lookups read the dictionary, while the node search walks every battle. The text and byte dumps
 * sort by GUID first, so their output does not depend on dictionary order, and Releasing disposes
 * whatever is still held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The ground battles each client plays, by GUID. Each one is also kept in the game entity
/// repository while it is registered, so that it can be found as a game entity.
/// </summary>
public class GroundBattleRepository : GameAncillary, IGroundBattleRepositoryService
{
	/// <summary>
	/// The single store that the count, enumerators and lookups all read; no value in it is null,
	/// because Register rejects null.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, GroundBattle> groundBattlesByGUID = new Dictionary<GameEntityGUID, GroundBattle>();

	/// <summary>
	/// Raised after one add or one remove, with the action and the battle's GUID; the bulk clear
	/// does not raise it.
	/// </summary>
	public event EventHandler<GroundBattleRepositoryChangeEventArgs> GroundBattleRepositoryChange;

	public event EventHandler<EventArgs> GroundBattleRepositoryCleared;

	public int GroundBattlesCount
	{
		get
		{
			return this.groundBattlesByGUID.Count;
		}
	}

	public IEnumerable<GroundBattle> GroundBattles
	{
		get
		{
			// This is the live value collection of the dictionary, so registering or unregistering
			// while a caller enumerates it makes the enumeration throw.
			return this.groundBattlesByGUID.Values;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// Publishes this instance as the repository service once the base binding has finished.
		serviceContainer.AddService<IGroundBattleRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IGroundBattleRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(GroundBattle groundBattle)
	{
		if (groundBattle == null)
		{
			throw new ArgumentNullException("groundBattle");
		}
		// Dictionary.Add throws on a duplicate GUID, so a battle cannot be registered twice.
		this.groundBattlesByGUID.Add(groundBattle.GUID, groundBattle);
		// The entity repository may be absent; the battle is then kept only here.
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(groundBattle);
		}
		this.OnGroundBattleRepositoryChange(CollectionChangeAction.Add, groundBattle.GUID);
	}

	public void Unregister(GroundBattle groundBattle)
	{
		if (groundBattle == null)
		{
			throw new ArgumentNullException("groundBattle");
		}
		// The battle is not disposed here: the caller does it when it wants to.
		if (this.groundBattlesByGUID.Remove(groundBattle.GUID))
		{
			// Only a battle that was actually held is removed from the entity repository and
			// announced; a battle that is not held is ignored without an event.
			this.UnregisterGameEntity(groundBattle.GUID);
			this.OnGroundBattleRepositoryChange(CollectionChangeAction.Remove, groundBattle.GUID);
		}
	}

	public bool TryGetValue(GameEntityGUID guid, out GroundBattle groundBattle)
	{
		return this.groundBattlesByGUID.TryGetValue(guid, out groundBattle);
	}

	/// <summary>
	/// An ongoing battle on the node comes first; a finished one is returned only when no other
	/// battle stands there.
	/// </summary>
	public GroundBattle GetGroundBattleOnNode(NodePosition nodePosition)
	{
		GroundBattle finishedGroundBattle = null;
		foreach (GroundBattle groundBattle in this.groundBattlesByGUID.Values)
		{
			// Battles with no defender node never match.
			if (groundBattle.DefenderNode == null || groundBattle.DefenderNode.NodePosition != nodePosition)
			{
				continue;
			}
			if (!groundBattle.Finished)
			{
				return groundBattle;
			}
			// When several finished battles stand on the node, the first one met in dictionary
			// order is kept. For example, with a finished A met before an ongoing B, B is
			// returned.
			if (finishedGroundBattle == null)
			{
				finishedGroundBattle = groundBattle;
			}
		}
		return finishedGroundBattle;
	}

	public void ClearFinishedGroundBattles()
	{
		List<GroundBattle> finishedGroundBattles = new List<GroundBattle>();
		foreach (GroundBattle groundBattle in this.groundBattlesByGUID.Values)
		{
			if (groundBattle.Finished)
			{
				finishedGroundBattles.Add(groundBattle);
			}
		}
		// Removals come after the loop, because removing from the dictionary during foreach throws.
		for (int index = 0; index < finishedGroundBattles.Count; index++)
		{
			GroundBattle groundBattle = finishedGroundBattles[index];
			this.groundBattlesByGUID.Remove(groundBattle.GUID);
			this.UnregisterGameEntity(groundBattle.GUID);
			// Unlike Unregister, this path also disposes each removed battle.
			groundBattle.Dispose();
		}
		// The Cleared event is raised even when nothing was removed.
		if (this.GroundBattleRepositoryCleared != null)
		{
			this.GroundBattleRepositoryCleared(this, EventArgs.Empty);
		}
	}

	public IEnumerator<GroundBattle> GetEnumerator()
	{
		return this.groundBattlesByGUID.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{
		// Prints a header line, then one line per battle indented two more spaces, with the GUID
		// padded left-aligned to four characters and the state to sixteen.
		content.AppendFormat("{0}[GroundBattles]\r\n", indent);
		foreach (GroundBattle groundBattle in this.GetSortedGroundBattles())
		{
			content.AppendFormat("{0}  #{1,-4} {2,-16} Turn={3} Attacker=#{4} Defender=#{5} System=#{6}\r\n", indent, groundBattle.GUID, groundBattle.State, groundBattle.CurrentTurn, groundBattle.AttackerEmpireGUID, groundBattle.DefenderEmpireGUID, groundBattle.DefenderColonizedStarSystemGUID);
		}
	}

	public byte[] DumpAsBytes()
	{
		// The writer closes the stream when it is disposed; MemoryStream.ToArray still works on a
		// closed stream.
		MemoryStream stream = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			foreach (GroundBattle groundBattle in this.GetSortedGroundBattles())
			{
				// Records use the same field order as the text dump: GUIDs are written as 64-bit
				// values and the state as its int value.
				writer.Write((ulong)groundBattle.GUID);
				writer.Write((int)groundBattle.State);
				writer.Write(groundBattle.CurrentTurn);
				writer.Write((ulong)groundBattle.AttackerEmpireGUID);
				writer.Write((ulong)groundBattle.DefenderEmpireGUID);
				writer.Write((ulong)groundBattle.DefenderColonizedStarSystemGUID);
			}
		}
		return stream.ToArray();
	}

	protected override void Releasing()
	{
		base.Releasing();
		// Disposes each battle without unregistering it from the entity repository and without
		// raising any event.
		foreach (GroundBattle groundBattle in this.groundBattlesByGUID.Values)
		{
			groundBattle.Dispose();
		}
		this.groundBattlesByGUID.Clear();
	}

	private List<GroundBattle> GetSortedGroundBattles()
	{
		List<GroundBattle> groundBattles = new List<GroundBattle>(this.groundBattlesByGUID.Values);
		// Sorting by GUID gives both dumps the same order whatever the dictionary order is.
		groundBattles.Sort((GroundBattle left, GroundBattle right) => left.GUID.CompareTo(right.GUID));
		return groundBattles;
	}

	private void UnregisterGameEntity(GameEntityGUID guid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Unregister(guid);
		}
	}

	private void OnGroundBattleRepositoryChange(CollectionChangeAction action, GameEntityGUID groundBattleGUID)
	{
		// With no subscriber, no event args are built.
		if (this.GroundBattleRepositoryChange != null)
		{
			this.GroundBattleRepositoryChange(this, new GroundBattleRepositoryChangeEventArgs(action, groundBattleGUID));
		}
	}
}
