/*
 * Submits one group's setup for an encounter, with the group index and whether this is the initial
 * setup. The setup is optional on the wire: a presence flag is written before it. Unpack builds
 * and reads a setup only when that flag is true and otherwise leaves GroupSetup unset.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Newtonsoft.Json;

public class OrderSubmitEncounterGroupSetup : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSubmitEncounterGroupSetup";

	public override StaticString Path
	{
		get
		{
			return OrderSubmitEncounterGroupSetup.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Control.Replicable)]
	public int GroupIndex { get; private set; }

	/// <summary>
	/// JsonIgnore keeps Newtonsoft.Json from including the setup in JSON output; the binary Pack
	/// path still writes it.
	/// </summary>
	[JsonIgnore]
	[Flow(Control.Replicable)]
	public EncounterGroupSetup GroupSetup { get; private set; }

	[Flow(Control.Replicable)]
	public bool IsInitialSetup { get; private set; }

	public OrderSubmitEncounterGroupSetup(GameEntityGUID encounterGUID, int groupIndex, EncounterGroupSetup groupSetup, bool isInitialSetup = false)
	{
		this.EncounterGUID = encounterGUID;
		this.GroupIndex = groupIndex;
		this.GroupSetup = groupSetup;
		this.IsInitialSetup = isInitialSetup;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write(this.GroupIndex);
		// IsInitialSetup goes out before the presence flag rather than in declaration order, and
		// Unpack reads it in this same order.
		writer.Write(this.IsInitialSetup);
		writer.Write(this.GroupSetup != null);
		if (this.GroupSetup != null)
		{
			this.GroupSetup.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.GroupIndex = reader.ReadInt32();
		this.IsInitialSetup = reader.ReadBoolean();
		bool hasGroupSetup = reader.ReadBoolean();
		if (hasGroupSetup)
		{
			this.GroupSetup = new EncounterGroupSetup();
			this.GroupSetup.Unpack(reader);
		}
	}
}
