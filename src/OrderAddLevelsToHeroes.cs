/*
 * Carries an amount of levels to add to a list of heroes identified by GUID. Pack writes the float
 * amount, then an Int32 count and one 8-byte GUID per hero. Unpack reads the same sequence back
 * into a fresh array.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderAddLevelsToHeroes : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderAddLevelsToHeroes";

	public OrderAddLevelsToHeroes(GameEntityGUID[] heroGUIDs, float amount)
	{
		this.HeroGUIDs = heroGUIDs;
		this.Amount = amount;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddLevelsToHeroes.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public float Amount { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public GameEntityGUID[] HeroGUIDs { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		// With no heroes only a zero count is written, and Unpack then produces an empty array
		// rather than null.
		writer.Write(this.HeroGUIDs.Length);
		for (int i = 0; i < this.HeroGUIDs.Length; i++)
		{
			writer.Write(this.HeroGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		int heroCount = reader.ReadInt32();
		List<GameEntityGUID> heroGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < heroCount; i++)
		{
			heroGUIDs.Add(reader.ReadUInt64());
		}
		this.HeroGUIDs = heroGUIDs.ToArray();
	}
}
