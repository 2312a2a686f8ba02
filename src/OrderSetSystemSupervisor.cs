/*
 * Assigns a supervisor definition, by name, to one star system of an empire. One constructor takes
 * engine types and the other takes a raw ulong and string; the raw one relies on GameEntityGUID
 * converting from ulong and casts the name to StaticString. Pack writes the GUID as a ulong and
 * the name as a length-prefixed string, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class OrderSetSystemSupervisor : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSetSystemSupervisor");

	/// <summary>
	/// Unlike the other orders in this set, these properties carry no Flow attribute.
	/// </summary>
	public GameEntityGUID StarSystemGUID { get; private set; }

	public StaticString SystemSupervisorDefinitionName { get; private set; }

	public OrderSetSystemSupervisor(int empireIndex, GameEntityGUID starSystemGuid, StaticString systemSupervisorDefinitionName) : base(empireIndex)
	{
		this.StarSystemGUID = starSystemGuid;
		this.SystemSupervisorDefinitionName = systemSupervisorDefinitionName;
	}

	public OrderSetSystemSupervisor(int empireIndex, ulong starSystemGuid, string systemSupervisorDefinitionName) : base(empireIndex)
	{
		this.StarSystemGUID = starSystemGuid;
		this.SystemSupervisorDefinitionName = (StaticString)systemSupervisorDefinitionName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSetSystemSupervisor.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.StarSystemGUID);
		writer.Write((string)this.SystemSupervisorDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StarSystemGUID = reader.ReadUInt64();
		this.SystemSupervisorDefinitionName = (StaticString)reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}; StarSystemGUID:{1}, SystemSupervisorDefinitionName:{2}", base.ToString(), this.StarSystemGUID, this.SystemSupervisorDefinitionName);
	}
}
