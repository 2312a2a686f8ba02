/*
 * Galaxy position context extended with Arrive and Frozen flags. The binary form appends the two
 * flags after the base position and start flag.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;

public class EntityActionContext_ObliteratorProjectileMovement : EntityActionContext_GalaxyPosition
{
	public EntityActionContext_ObliteratorProjectileMovement(GalaxyPosition destination, bool start, bool arrive, bool frozen) : base(destination, start)
	{
		this.Arrive = arrive;
		this.Frozen = frozen;
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_ObliteratorProjectileMovement()
	{
	}


	/// <summary>
	/// This does not chain to the base, so only Arrive and Frozen pass through the store attributes
	/// here.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Arrive = serializer.SerializeAttribute<bool>("Arrive", this.Arrive);
		this.Frozen = serializer.SerializeAttribute<bool>("Frozen", this.Frozen);
	}

	/// <summary>
	/// Left empty, without the base call, so the Position element is not handled by this class in
	/// the store.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public bool Arrive { get; private set; }

	public bool Frozen { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		// The base writes X, Y and Start first, then Arrive and Frozen follow. Deserialize reads
		// them back in the same order.
		base.Serialize(writer);

		writer.Write(this.Arrive);
		writer.Write(this.Frozen);
	}


	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		this.Arrive = reader.ReadBoolean();
		this.Frozen = reader.ReadBoolean();
	}
}
