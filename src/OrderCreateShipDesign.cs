/*
 * Requests a ship design built from a named hull, a role and per-slot module names, plus display
 * names, tags, visibility flags and model/revision numbers. Pack writes strings with null replaced
 * by empty, and writes the layout and tags as a count followed by their items, then the flags and
 * numbers. Unpack reads the same sequence and always rebuilds Layout and Tags as non-null
 * collections. Both constructors make the design editable and use ShipDesign.ModelInvalid unless a
 * model is passed.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a ship design from a hull, a role and a layout (the module names, one per slot of the
/// hull's layout). A design of an existing model becomes a new revision of it; the preprocessor
/// fixes the GUID, the model and the revisions.
/// </summary>
public class OrderCreateShipDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateShipDesign";

	public OrderCreateShipDesign()
	{
		this.Model = ShipDesign.ModelInvalid;
		this.Editable = true;
	}

	/// <summary>
	/// The model defaults to ShipDesign.ModelInvalid, the same value the parameterless constructor
	/// sets.
	/// </summary>
	public OrderCreateShipDesign(int empireIndex, StaticString hullName, StaticString roleName, StaticString[] layout, uint model = ShipDesign.ModelInvalid)
		: base(empireIndex)
	{
		this.HullName = hullName;
		this.RoleName = roleName;
		this.Layout = layout;
		this.Model = model;
		this.Editable = true;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateShipDesign.AuthenticationPath;
		}
	}

	public StaticString HullName { get; set; }

	public StaticString RoleName { get; set; }

	public StaticString[] Layout { get; set; }

	public string UserName { get; set; }

	public string DefaultName { get; set; }

	public Tags Tags { get; set; }

	public bool Hidden { get; set; }

	public bool Editable { get; set; }

	public bool IncrementDisplayedRevision { get; set; }

	public GameEntityGUID ShipDesignGUID { get; set; }

	public uint Model { get; set; }

	public uint Revision { get; set; }

	public uint DisplayedRevision { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Casting StaticString to string lets a null name be written as an empty string, since
		// BinaryWriter.Write throws on a null string.
		writer.Write((string)this.HullName ?? string.Empty);
		writer.Write((string)this.RoleName ?? string.Empty);
		// The layout is written as a count followed by one name per slot; for example, a
		// three-slot layout writes 3 and then three strings. A null layout writes a count of 0 and
		// reads back as an empty array.
		writer.Write(this.Layout != null ? this.Layout.Length : 0);
		for (int index = 0; this.Layout != null && index < this.Layout.Length; index++)
		{
			writer.Write((string)this.Layout[index] ?? string.Empty);
		}

		writer.Write(this.UserName ?? string.Empty);
		writer.Write(this.DefaultName ?? string.Empty);
		// Tags are flattened to an array first, so the count written matches the items that
		// follow. A null Tags writes a count of 0.
		StaticString[] tags = (this.Tags != null) ? this.Tags.ToArray() : new StaticString[0];
		writer.Write(tags.Length);
		for (int index = 0; index < tags.Length; index++)
		{
			writer.Write((string)tags[index]);
		}

		// The three flags, then the GUID, model and both revision numbers follow in this exact
		// order, which Unpack mirrors.
		writer.Write(this.Hidden);
		writer.Write(this.Editable);
		writer.Write(this.IncrementDisplayedRevision);
		writer.Write((ulong)this.ShipDesignGUID);
		writer.Write(this.Model);
		writer.Write(this.Revision);
		writer.Write(this.DisplayedRevision);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HullName = reader.ReadString();
		this.RoleName = reader.ReadString();
		this.Layout = new StaticString[reader.ReadInt32()];
		for (int index = 0; index < this.Layout.Length; index++)
		{
			this.Layout[index] = reader.ReadString();
		}

		this.UserName = reader.ReadString();
		this.DefaultName = reader.ReadString();
		// A fresh Tags collection is built and filled one tag at a time, so after Unpack Tags is
		// never null.
		this.Tags = new Tags();
		int tagsCount = reader.ReadInt32();
		for (int index = 0; index < tagsCount; index++)
		{
			this.Tags.AddTag(reader.ReadString());
		}

		this.Hidden = reader.ReadBoolean();
		this.Editable = reader.ReadBoolean();
		this.IncrementDisplayedRevision = reader.ReadBoolean();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.Model = reader.ReadUInt32();
		this.Revision = reader.ReadUInt32();
		this.DisplayedRevision = reader.ReadUInt32();
	}
}
