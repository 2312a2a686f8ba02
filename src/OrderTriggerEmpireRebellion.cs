/*
 * Wraps one empire index for a rebellion trigger and serializes it as a single 32-bit integer
 * after the base order data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;

public class OrderTriggerEmpireRebellion : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderTriggerEmpireRebellion";

	public override StaticString Path
	{
		get
		{
			return OrderTriggerEmpireRebellion.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public int EmpireIndex { get; private set; }

	/// <summary>
	/// Builds the base with its parameterless constructor; the index is held only in this class's
	/// own EmpireIndex.
	/// </summary>
	public OrderTriggerEmpireRebellion(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}: EmpireIndex:{1}", base.ToString(), this.EmpireIndex);
	}
}
