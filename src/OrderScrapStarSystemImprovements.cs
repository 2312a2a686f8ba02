/*
 * Carries a request to scrap a set of improvements in one star system, together with a Force flag,
 * and turns it into bytes and back. Pack writes the base order fields, the system GUID, an Int32
 * count followed by the improvement GUIDs, and then the flag. Unpack reads them back in that same
 * order. Any field added to one method must be added to the other at the same position, or every
 * later field is misread.
 */
using System.IO;
using System.Text;
using Cyrotor;

public class OrderScrapStarSystemImprovements : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderScrapImprovement";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID StarSystemGUID
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID[] ImprovementGUIDs
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Disabled)]
	public bool Force
	{
		get;
		private set;
	}

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// The array reference is stored as given, not copied, and it must be non-null because Pack and
	/// ToString read its Length.
	/// </summary>
	public OrderScrapStarSystemImprovements(int empireIndex, GameEntityGUID starSystemGuid, GameEntityGUID[] improvementGUIDs, bool force)
		: base(empireIndex)
	{
		StarSystemGUID = starSystemGuid;
		ImprovementGUIDs = improvementGUIDs;
		Force = force;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(StarSystemGUID);
		writer.Write(ImprovementGUIDs.Length);
		for (int i = 0; i < ImprovementGUIDs.Length; i++)
		{
			writer.Write(ImprovementGUIDs[i]);
		}
		writer.Write(Force);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		StarSystemGUID = reader.ReadUInt64();
		// Each GUID is read back as a UInt64, so ReadCount is given 8 bytes per element to bound
		// the count before the array is allocated.
		ImprovementGUIDs = new GameEntityGUID[ReadCount(reader, 8)];
		for (int i = 0; i < ImprovementGUIDs.Length; i++)
		{
			ImprovementGUIDs[i] = reader.ReadUInt64();
		}
		Force = reader.ReadBoolean();
	}

	/// <summary>
	/// Reads an Int32 count and throws EndOfStreamException when it is negative or, on a seekable
	/// stream, when the remaining bytes cannot hold that many elements. For example, with 20 bytes
	/// left and element size 8, at most 2 is accepted (20 / 8 rounds down), and a count of 3
	/// throws. On a non-seekable stream only the sign is checked.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new EndOfStreamException();
		}
		return count;
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// The first GUID is appended without a separator and later ones with a leading comma. With
		// no improvements, the text ends right after 'ImprovementGUIDs: '.
		stringBuilder.AppendFormat("{0}; StarSystemGUID:{1}, ImprovementGUIDs: ", base.ToString(), StarSystemGUID);
		for (int i = 0; i < ImprovementGUIDs.Length; i++)
		{
			if (i > 0)
			{
				stringBuilder.AppendFormat(", {0}", ImprovementGUIDs[i]);
			}
			else
			{
				stringBuilder.Append((ulong)ImprovementGUIDs[i]);
			}
		}
		return stringBuilder.ToString();
	}
}
