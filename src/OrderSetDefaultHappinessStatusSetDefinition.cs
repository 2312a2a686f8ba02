/*
 * Asks for a named happiness status set to become the empire's default, with a flag saying whether
 * to override the current status. Both are packed after the base order fields. ToString labels the
 * name as DefinitionName.
 */
using System.IO;
using Cyrotor;

public class OrderSetDefaultHappinessStatusSetDefinition : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetHappinessStatusSetDefinition";

	[Order.Flow(Order.Control.Check)]
	public StaticString HappinessStatusSetDefinitionName
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Check)]
	public bool OverrideCurrentStatus
	{
		get;
		private set;
	}

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// overrideCurrentStatus defaults to true, so callers that omit it request an override.
	/// </summary>
	public OrderSetDefaultHappinessStatusSetDefinition(int empireIndex, StaticString happinessStatusSetDefinitionName, bool overrideCurrentStatus = true)
		: base(empireIndex)
	{
		HappinessStatusSetDefinitionName = happinessStatusSetDefinitionName;
		OverrideCurrentStatus = overrideCurrentStatus;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(HappinessStatusSetDefinitionName);
		writer.Write(OverrideCurrentStatus);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Read in Pack's order: the name first, then the flag.
		HappinessStatusSetDefinitionName = reader.ReadString();
		OverrideCurrentStatus = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}; DefinitionName:{1}, OverrideCurrentStatus:{2}", base.ToString(), HappinessStatusSetDefinitionName, OverrideCurrentStatus);
	}
}
