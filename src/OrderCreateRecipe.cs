/*
 * Requests a recipe built from a blueprint's ingredient resource names and slot index. The public
 * constructor copies the names from the Recipe's ingredients, and the protected one takes raw
 * strings. Pack writes each name as a 4-byte character count followed by its characters, and
 * Unpack rebuilds the list from that layout, with ReadCount guarding both counts.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

public class OrderCreateRecipe : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderCreateRecipe";

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// JsonIgnore keeps this list out of JSON, but Pack still writes it in binary form.
	/// </summary>
	[Flow(Order.Control.ServerRead), JsonIgnore]
	public List<StaticString> Resources
	{
		get;
		private set;
	}

	[Flow(Order.Control.ClientRead)]
	public GameEntityGUID RecipeGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.ServerRead)]
	public int SlotIndex
	{
		get;
		private set;
	}

	public OrderCreateRecipe(int empireIndex, Recipe blueprint)
		: base(empireIndex)
	{
		RecipeGUID = GameEntityGUID.Zero;
		Resources = new List<StaticString>();
		SlotIndex = blueprint.SlotIndex;
		foreach (RecipeIngredientDefinition ingredient in blueprint.Ingredients)
		{
			Resources.Add(ingredient.Resource.Name);
		}
	}

	protected OrderCreateRecipe(int empireIndex, string[] resources, int slotIndex)
		: base(empireIndex)
	{
		RecipeGUID = GameEntityGUID.Zero;
		SlotIndex = slotIndex;
		Resources = new List<StaticString>(resources.Length);
		for (int i = 0; i < resources.Length; i++)
		{
			Resources.Add(resources[i]);
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)RecipeGUID);
		writer.Write(SlotIndex);
		writer.Write(Resources.Count);
		foreach (StaticString resource in Resources)
		{
			// The prefix counts characters, not bytes, which matches ReadChars(count) in Unpack.
			writer.Write(resource.ToString().Length);
			writer.Write(resource.ToString().ToCharArray());
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		RecipeGUID = (GameEntityGUID)reader.ReadUInt64();
		SlotIndex = reader.ReadInt32();
		// Each resource needs at least its 4-byte length prefix, hence 4 here. Each character
		// takes at least one byte, hence 1 below.
		int resourceCount = ReadCount(reader, 4);
		Resources = new List<StaticString>();
		for (int i = 0; i < resourceCount; i++)
		{
			int count = ReadCount(reader, 1);
			string text = new string(reader.ReadChars(count));
			Resources.Add(text);
		}
	}

	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return count;
	}
}
