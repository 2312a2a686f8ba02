/*
 * Carries diplomacy term feedback between two empires as four TermFeedback arrays: general terms,
 * resources, star systems and technologies. Pack writes the two empire indices and then each array
 * through PackArray. Unpack reads them back through UnpackArray in the same order, so reordering
 * either side would misread every later array. TermFeedback.Pack and TermFeedback.Unpack handle
 * the bytes of each item.
 */
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.IO;

public class OrderUpdateAIDiplomacyTermFeedback : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderUpdateAIDiplomacyTermFeedback";

	public override StaticString Path
	{
		get
		{
			return OrderUpdateAIDiplomacyTermFeedback.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public int MyEmpireIndex { get; set; }

	[Flow(Order.Control.GameClient)]
	public int OtherEmpireIndex { get; set; }

	[Flow(Order.Control.GameClient)]
	public TermFeedback[] TermFeedbacks { get; private set; }

	[Flow(Order.Control.GameClient)]
	public TermFeedback[] ResourceFeedbacks { get; private set; }

	[Flow(Order.Control.GameClient)]
	public TermFeedback[] StarSystemFeedbacks { get; private set; }

	[Flow(Order.Control.GameClient)]
	public TermFeedback[] TechnologyFeedbacks { get; private set; }

	/// <summary>
	/// The arrays are stored as the references passed in. This constructor is private.
	/// </summary>
	private OrderUpdateAIDiplomacyTermFeedback(int myEmpireIndex, int otherEmpireIndex, TermFeedback[] termFeedbacks, TermFeedback[] resourceFeedbacks, TermFeedback[] starSystemFeedbacks, TermFeedback[] technologyFeedbacks)
	{
		this.MyEmpireIndex = myEmpireIndex;
		this.OtherEmpireIndex = otherEmpireIndex;
		this.TermFeedbacks = termFeedbacks;
		this.ResourceFeedbacks = resourceFeedbacks;
		this.StarSystemFeedbacks = starSystemFeedbacks;
		this.TechnologyFeedbacks = technologyFeedbacks;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MyEmpireIndex);
		writer.Write(this.OtherEmpireIndex);
		this.PackArray(writer, this.TermFeedbacks);
		this.PackArray(writer, this.ResourceFeedbacks);
		this.PackArray(writer, this.StarSystemFeedbacks);
		this.PackArray(writer, this.TechnologyFeedbacks);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MyEmpireIndex = reader.ReadInt32();
		this.OtherEmpireIndex = reader.ReadInt32();
		this.TermFeedbacks = this.UnpackArray(reader);
		this.ResourceFeedbacks = this.UnpackArray(reader);
		this.StarSystemFeedbacks = this.UnpackArray(reader);
		this.TechnologyFeedbacks = this.UnpackArray(reader);
	}

	/// <summary>
	/// Reads a 32-bit count and then that many items through TermFeedback.Unpack. A count of 0
	/// gives an empty array, never null.
	/// </summary>
	private TermFeedback[] UnpackArray(BinaryReader reader)
	{
		int feedbackCount = reader.ReadInt32();
		List<TermFeedback> unpackedFeedbacks = new List<TermFeedback>();
		for (int i = 0; i < feedbackCount; i++)
		{
			unpackedFeedbacks.Add(TermFeedback.Unpack(reader));
		}
		return unpackedFeedbacks.ToArray();
	}

	/// <summary>
	/// Writes the length and then each item. A null array is written as a count of 0, so it comes
	/// back from UnpackArray as an empty array. For example, arrays of length 2, null, 0 and 1 give
	/// counts 2, 0, 0 and 1 in the stream.
	/// </summary>
	private void PackArray(BinaryWriter writer, TermFeedback[] array)
	{
		if (array != null)
		{
			int feedbackCount = array.Length;
			writer.Write(feedbackCount);
			for (int i = 0; i < feedbackCount; i++)
			{
				TermFeedback.Pack(array[i], writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}
}
