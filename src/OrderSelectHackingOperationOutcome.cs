/*
 * Carries the choice of an outcome for one hacking operation, with an optional parameter and a
 * Validate flag, and serializes it. Unlike the empire-scoped orders, both constructors call the
 * base constructor with no empire index. Pack and Unpack handle the GUID, outcome name, parameter
 * and flag in the same order.
 */
using System.IO;
using Cyrotor;

public class OrderSelectHackingOperationOutcome : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSelectHackingOperationOutcome";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID HackingOperationGUID { get; set; }

	[Order.Flow(Order.Control.Check)]
	public StaticString OutcomeDefinitionName { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public StaticString Parameter { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public bool Validate { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// A null parameter is replaced with StaticString.Empty, so Pack and ToString get a value
	/// rather than null.
	/// </summary>
	public OrderSelectHackingOperationOutcome(GameEntityGUID hackingOperationGUID, StaticString outcomeDefinitionName, StaticString parameter, bool validate)
	{
		HackingOperationGUID = hackingOperationGUID;
		OutcomeDefinitionName = outcomeDefinitionName;
		Parameter = parameter ?? StaticString.Empty;
		Validate = validate;
	}

	/// <summary>
	/// Builds the same order from a raw ulong and plain strings, wrapping each in its
	/// GameEntityGUID or StaticString type. Here the parameter is wrapped as given, with no null
	/// substitution.
	/// </summary>
	public OrderSelectHackingOperationOutcome(ulong hackingOperationGUID, string outcomeDefinition, string parameter, bool validate)
	{
		HackingOperationGUID = new GameEntityGUID(hackingOperationGUID);
		OutcomeDefinitionName = new StaticString(outcomeDefinition);
		Parameter = new StaticString(parameter);
		Validate = validate;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(HackingOperationGUID);
		writer.Write(OutcomeDefinitionName);
		writer.Write(Parameter);
		writer.Write(Validate);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HackingOperationGUID = reader.ReadUInt64();
		// Both names come back through ReadString, in the order Pack wrote them.
		OutcomeDefinitionName = reader.ReadString();
		Parameter = reader.ReadString();
		Validate = reader.ReadBoolean();
	}

	public override string ToString()
	{
		// Parameter is shown between single quotes, so an empty value still appears as ''.
		return string.Format("{0}; HackingOperationGUID:{1}, OutcomeDefinitionName:{2}, Parameter:'{3}', Validate:{4}", base.ToString(), HackingOperationGUID, OutcomeDefinitionName, Parameter, Validate);
	}
}
