/*
 * Records an entity property taking a new value, together with the change, packed as the name
 * string followed by two floats.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// A property of an entity that took a new value (hull points, shield...), with the change.
/// </summary>
public class EncounterReportInstruction_UpdateProperty : EncounterReportInstruction
{
	public EncounterReportInstruction_UpdateProperty()
	{
	}

	public EncounterReportInstruction_UpdateProperty(double startTime, GameEntityGUID entityEncounterGUID, StaticString propertyName, float newValue, float valueDelta)
		: base(startTime, entityEncounterGUID)
	{
		this.PropertyName = propertyName;
		this.NewValue = newValue;
		// Both the result and the delta are kept, so a reader does not need the earlier value: a
		// new value of 80 with a delta of -20 means the property was 100.
		this.ValueDelta = valueDelta;
	}

	public float NewValue { get; private set; }

	public StaticString PropertyName { get; private set; }

	public float ValueDelta { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PropertyName.ToString());
		writer.Write(this.NewValue);
		writer.Write(this.ValueDelta);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PropertyName = new StaticString(reader.ReadString());
		this.NewValue = reader.ReadSingle();
		this.ValueDelta = reader.ReadSingle();
	}
}
