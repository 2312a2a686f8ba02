/*
 * Carries a play name and a deck slot index for one empire. They are written after the base order
 * data as a length-prefixed string and then a 32-bit integer, and Unpack must read them in exactly
 * that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Puts a battle play, by name, in a slot of the empire's play deck.
/// </summary>
public class OrderBindPlayToDeckSlot : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderBindPlayToDeckSlot";

	public OrderBindPlayToDeckSlot()
	{
	}

	public OrderBindPlayToDeckSlot(int empireIndex, StaticString playName, int deckSlotIndex)
		: base(empireIndex)
	{
		this.PlayName = playName;
		this.DeckSlotIndex = deckSlotIndex;
	}

	public override StaticString Path
	{
		get
		{
			return OrderBindPlayToDeckSlot.AuthenticationPath;
		}
	}

	public StaticString PlayName { get; set; }

	public int DeckSlotIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// BinaryWriter.Write(string) throws on null, so a missing name is sent as an empty string
		// and comes back from Unpack as empty rather than null.
		writer.Write((string)this.PlayName ?? string.Empty);
		writer.Write(this.DeckSlotIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlayName = reader.ReadString();
		this.DeckSlotIndex = reader.ReadInt32();
	}
}
