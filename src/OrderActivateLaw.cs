/*
 * Requests activation of a law definition for an empire, optionally forced, and carries the GUID
 * of the law entity. The two-argument constructors default IsForced to false. Pack and Unpack
 * handle the name, the law GUID and the flag in that fixed order after the base order data.
 */
using System.IO;
using Cyrotor;

public class OrderActivateLaw : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderActivateLaw";

	public OrderActivateLaw(int empireIndex, StaticString lawDefinitionName, bool isForced) : base(empireIndex)
	{
		this.LawDefinitionName = lawDefinitionName;
		this.IsForced = isForced;
	}

	public OrderActivateLaw(int empireIndex, StaticString lawDefinitionName) : this(empireIndex, lawDefinitionName, false)
	{
	}

	/// <summary>
	/// The string overload passes lawDefinitionName to the three-argument constructor, which takes
	/// a StaticString, so the string is converted on the way.
	/// </summary>
	public OrderActivateLaw(int empireIndex, string lawDefinitionName) : this(empireIndex, lawDefinitionName, false)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderActivateLaw.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString LawDefinitionName { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public bool IsForced { get; private set; }

	/// <summary>
	/// The law GUID has a public setter and is set by no constructor, so it keeps its default value
	/// until assigned and is packed either way.
	/// </summary>
	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID LawGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.LawDefinitionName);
		// The GUID is read back with ReadUInt64, so it must be written as an 8-byte value between
		// the name and the flag.
		writer.Write(this.LawGUID);
		writer.Write(this.IsForced);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LawDefinitionName = reader.ReadString();
		this.LawGUID = reader.ReadUInt64();
		this.IsForced = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}; LawDefinitionName:{1}, IsForced:{2}, LawGUID:{3}", new object[]
		{
			base.ToString(),
			this.LawDefinitionName,
			this.IsForced,
			this.LawGUID
		});
	}
}
