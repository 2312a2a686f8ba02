/*
 * Applies a named descriptor to a set of target GUIDs, or removes it when Remove is set. Pack
 * writes the name, then the target count and one ulong per target, then the flag; Unpack reads
 * them back in that order into a fresh array. ToString lists the descriptor and each target GUID.
 */
using System.Collections.Generic;
using System.Text;
using Cyrotor;

public class OrderApplyDescriptor : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderApplyDescriptor";

	public OrderApplyDescriptor(StaticString descriptorName, GameEntityGUID[] targets, bool remove)
	{
		this.Targets = targets;
		this.DescriptorName = descriptorName;
		this.Remove = remove;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyDescriptor.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Disallowed)]
	public GameEntityGUID[] Targets { get; private set; }

	[Order.Flow(Order.Control.Disallowed)]
	public StaticString DescriptorName { get; private set; }

	[Order.Flow(Order.Control.Disallowed)]
	public bool Remove { get; private set; }

	public override void Pack(global::System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DescriptorName);
		// Targets must not be null because its Length is read; an empty array writes only a zero
		// count before the flag.
		writer.Write(this.Targets.Length);
		for (int i = 0; i < this.Targets.Length; i++)
		{
			writer.Write((ulong)this.Targets[i]);
		}
		writer.Write(this.Remove);
	}

	public override void Unpack(global::System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.DescriptorName = reader.ReadString();
		int targetCount = reader.ReadInt32();
		List<GameEntityGUID> targets = new List<GameEntityGUID>();
		for (int i = 0; i < targetCount; i++)
		{
			targets.Add(reader.ReadUInt64());
		}
		this.Targets = targets.ToArray();
		this.Remove = reader.ReadBoolean();
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(base.ToString());
		stringBuilder.Append(" Descriptor: ");
		stringBuilder.Append((string)this.DescriptorName);
		stringBuilder.Append(" Targets: ");
		// This builds text such as "<base> Descriptor: D Targets: 12 34 ", with a space after
		// every target including the last, and nothing after "Targets: " when the array is empty.
		// The Remove flag is not printed.
		for (int i = 0; i < this.Targets.Length; i++)
		{
			stringBuilder.Append((ulong)this.Targets[i]);
			stringBuilder.Append(" ");
		}
		return stringBuilder.ToString();
	}
}
