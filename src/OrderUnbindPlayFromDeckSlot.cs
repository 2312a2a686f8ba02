/*
 * Holds one deck slot index for an unbind and serializes it as a 32-bit integer after the base
 * order data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderUnbindPlayFromDeckSlot : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUnbindPlayFromDeckSlot";

	public override StaticString Path
	{
		get
		{
			return OrderUnbindPlayFromDeckSlot.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public int DeckSlotIndex { get; set; }

	/// <summary>
	/// The index is stored as given, with no range check. It has a public setter, so it can change
	/// after construction.
	/// </summary>
	public OrderUnbindPlayFromDeckSlot(int empireIndex, int deckSlotIndex) : base(empireIndex)
	{
		this.DeckSlotIndex = deckSlotIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DeckSlotIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DeckSlotIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}; DeckSlotIndex:{1}", base.ToString(), this.DeckSlotIndex);
	}
}
