/*
 * Carries a victory announcement for one or more empires as an order: each position pairs an
 * empire index with a victory type. Pack writes both arrays as count-prefixed blocks after the
 * base order data, and Unpack reads them back in the same sequence, so the two methods must change
 * together. The single-empire constructor wraps its two arguments in one-element arrays, so the
 * rest of the code handles only the array form.
 */
using System.Collections.Generic;
using Cyrotor;

public class OrderAchieveVictory : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderAchieveVictory";

	public OrderAchieveVictory(int[] empireIndexes, StaticString[] victoryTypes)
	{
		this.EmpireIndexes = empireIndexes;
		this.VictoryTypes = victoryTypes;
	}

	public OrderAchieveVictory(int empireIndex, StaticString victoryType)
	{
		this.EmpireIndexes = new int[]
		{
			empireIndex
		};
		this.VictoryTypes = new StaticString[]
		{
			victoryType
		};
	}

	public override StaticString Path
	{
		get
		{
			return OrderAchieveVictory.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Disallowed)]
	public int[] EmpireIndexes { get; private set; }

	[Order.Flow(Order.Control.Disallowed)]
	public StaticString[] VictoryTypes { get; set; }

	public override void Pack(global::System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		// Each array is written as an Int32 count followed by its items, and Unpack relies on that
		// count to know how many entries to read; an empty array writes only a zero count.
		writer.Write(this.EmpireIndexes.Length);
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			writer.Write(this.EmpireIndexes[i]);
		}
		writer.Write(this.VictoryTypes.Length);
		for (int j = 0; j < this.VictoryTypes.Length; j++)
		{
			writer.Write(this.VictoryTypes[j]);
		}
	}

	public override void Unpack(global::System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		int entryCount = reader.ReadInt32();
		List<int> empireIndexes = new List<int>();
		for (int i = 0; i < entryCount; i++)
		{
			empireIndexes.Add(reader.ReadInt32());
		}
		this.EmpireIndexes = empireIndexes.ToArray();
		entryCount = reader.ReadInt32();
		List<StaticString> victoryTypes = new List<StaticString>();
		for (int j = 0; j < entryCount; j++)
		{
			victoryTypes.Add(reader.ReadString());
		}
		this.VictoryTypes = victoryTypes.ToArray();
	}

	public override string ToString()
	{
		global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
		stringBuilder.Append(base.ToString());
		// Entries are paired by position, so VictoryTypes needs at least as many items as
		// EmpireIndexes. Two empires print as "<base>; EmpireIndex:1, VictoryType:A -
		// EmpireIndex:2, VictoryType:B".
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			if (i == 0)
			{
				stringBuilder.Append("; ");
			}
			else
			{
				stringBuilder.Append(" - ");
			}
			stringBuilder.AppendFormat("EmpireIndex:{0}, VictoryType:{1}", this.EmpireIndexes[i], this.VictoryTypes[i]);
		}
		return stringBuilder.ToString();
	}
}
