/*
 * Names a technology to unlock and whether to notify, serialized after the base data as the name
 * and then the flag. Unlike the other Order classes alongside it, neither property carries a Flow
 * attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;

public class OrderUnlockTechnology : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderUnlockTechnology";

	public override StaticString Path
	{
		get
		{
			return OrderUnlockTechnology.AuthenticationPath;
		}
	}

	public StaticString TechnologyName { get; private set; }

	public bool Notify { get; private set; }

	/// <summary>
	/// The short form sets Notify to true; the three-argument form lets a caller turn it off.
	/// </summary>
	public OrderUnlockTechnology(int empireIndex, StaticString technologyName) : base(empireIndex)
	{
		this.TechnologyName = technologyName;
		this.Notify = true;
	}

	public OrderUnlockTechnology(int empireIndex, StaticString technologyName, bool notify) : base(empireIndex)
	{
		this.TechnologyName = technologyName;
		this.Notify = notify;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TechnologyName);
		writer.Write(this.Notify);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TechnologyName = reader.ReadString();
		this.Notify = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}; TechnologyName:{1}, Notify:{2}", base.ToString(), this.TechnologyName, this.Notify);
	}
}
