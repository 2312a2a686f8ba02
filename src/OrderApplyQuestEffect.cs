/*
 * Game-server order naming a quest effect, the quest instance it applies to, an entity GUID and a
 * context GUID. It keeps its own EmpireIndex, set in the constructor without being passed to the
 * base constructor, and packs that index right after the base data. Unpack reads every field back
 * in Pack's order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Applies a quest effect, by name, to a quest instance.
/// </summary>
public class OrderApplyQuestEffect : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderApplyQuestEffect";

	public OrderApplyQuestEffect(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderApplyQuestEffect.AuthenticationPath;
		}
	}

	public GameEntityGUID GUID { get; set; }

	public StaticString EffectName { get; set; }

	public ulong QuestInstanceId { get; set; }

	public GameEntityGUID Context { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GUID);
		// An empty or null effect name is written as an empty string.
		writer.Write(StaticString.IsNullOrEmpty(this.EffectName) ? string.Empty : this.EffectName.ToString());
		writer.Write(this.QuestInstanceId);
		writer.Write((ulong)this.Context);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GUID = reader.ReadUInt64();
		this.EffectName = reader.ReadString();
		this.QuestInstanceId = reader.ReadUInt64();
		this.Context = reader.ReadUInt64();
	}
}
