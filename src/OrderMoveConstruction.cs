/*
 * Carries the context whose construction queue changes, the construction to move and the index it
 * should move to.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Moves a construction to another position in the construction queue of a context.
/// </summary>
public class OrderMoveConstruction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderMoveConstruction";

	/// <summary>
	/// Leaves every field at its default for Unpack to fill.
	/// </summary>
	public OrderMoveConstruction()
	{
	}

	/// <summary>
	/// All three values are only stored, and nothing here checks that the index is in range.
	/// </summary>
	public OrderMoveConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGameEntityGUID, int newIndex)
		: base(empireIndex)
	{
		this.ContextGUID = contextGUID;
		this.ConstructionGameEntityGUID = constructionGameEntityGUID;
		this.NewIndex = newIndex;
	}

	public override StaticString Path
	{
		get
		{
			return OrderMoveConstruction.AuthenticationPath;
		}
	}

	public GameEntityGUID ContextGUID { get; set; }

	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	public int NewIndex { get; set; }

	/// <summary>
	/// Writes 20 bytes after the base fields: two 8-byte GUIDs, then the 4-byte index, in the order
	/// Unpack reads them.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ContextGUID);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
		writer.Write(this.NewIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.NewIndex = reader.ReadInt32();
	}
}
