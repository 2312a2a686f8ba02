/*
 * Describes one auction step: an action such as selling or destroying, taken on a named element at
 * a named location. It also records the upkeep that step saves and the resources it gains at once.
 * Instances move through two serialization paths, a binary Pack/Unpack pair and Cyrotor
 * attribute/element serialization, and both must cover the same members. Every public constructor
 * sets Quantity to 1 and fills both resource arrays. The private constructor exists for Unpack,
 * which then sets every member from the stream. ActionName and LocationTypeName build key strings
 * from the enum names.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.IO;

public class AuctionInstruction : ISerializable
{
	/// <summary>
	/// The values are explicit because Pack writes the action as an int and Unpack casts it back,
	/// so renumbering changes what packed data means.
	/// </summary>
	public enum AuctionAction
	{
		Scrap = 0,
		Sell = 1,
		Abrogate = 2,
		Unassign = 3,
		Destroy = 4,
		Cancel = 5
	}

	/// <summary>
	/// These values are implicit, so their order fixes the int that Pack writes; inserting or
	/// reordering entries shifts the meaning of data already packed.
	/// </summary>
	public enum AuctionLocationType
	{
		StarSystem,
		Planet,
		Fleet,
		Empire,
		Senate
	}

	public enum AuctionType
	{
		Hero,
		Ship,
		Improvement,
		Resource,
		Law,
		TimeBubble,
		FactionPact,
		HackingProgram,
		HackingBeacon
	}

	public string ActionName
	{
		get
		{
			// For example, Action Sell with Type Ship gives "AuctionActionSellShip".
			return "AuctionAction" + Action.ToString() + Type.ToString();
		}
	}

	public string ElementName { get; set; }

	public string LocationName { get; set; }

	public string LocationTypeName
	{
		get
		{
			// For example, LocationType Planet gives "AuctionLocationPlanet".
			return "AuctionLocation" + LocationType.ToString();
		}
	}

	public AuctionAction Action { get; set; }

	public AuctionLocationType LocationType { get; set; }

	public AuctionType Type { get; set; }
	public int Quantity { get; set; }

	/// <summary>
	/// Chains to the protected constructor with quantity 1, then wraps each single amount in a
	/// one-element array.
	/// </summary>
	public AuctionInstruction(AuctionType type, AuctionAction action, string elementName, string locationName, AuctionLocationType locationType, ResourceAmount savedUpkeep, ResourceAmount immediateGain) : this(type, action, elementName, locationName, locationType, 1)
	{
		this.SavedUpkeep = new ResourceAmount[] { savedUpkeep };
		this.ImmediateGain = new ResourceAmount[] { immediateGain };
	}

	public AuctionInstruction(AuctionType type, AuctionAction action, string elementName, string locationName, AuctionLocationType locationType, ResourceAmount savedUpkeep) : this(type, action, elementName, locationName, locationType, 1)
	{
		this.SavedUpkeep = new ResourceAmount[] { savedUpkeep };
		// The empty array, rather than null, lets Pack write a count of 0 and skip the loop.
		this.ImmediateGain = new ResourceAmount[0];
	}

	public AuctionInstruction(AuctionType type, AuctionAction action, string elementName, string locationName, AuctionLocationType locationType, ResourceAmount[] savedUpkeep) : this(type, action, elementName, locationName, locationType, 1)
	{
		// The array is stored as passed. It must not be null, because Pack reads its Length.
		this.SavedUpkeep = savedUpkeep;
		this.ImmediateGain = new ResourceAmount[0];
	}

	/// <summary>
	/// Sets only the scalar members; the public constructors fill the two arrays afterwards.
	/// </summary>
	protected AuctionInstruction(AuctionType type, AuctionAction action, string elementName, string locationName, AuctionLocationType locationType, int quantity) : this()
	{
		this.Action = action;
		this.Type = type;
		this.ElementName = elementName;
		this.LocationName = locationName;
		this.LocationType = locationType;
		this.Quantity = quantity;
	}
	
	private AuctionInstruction()
	{
	}

	public ResourceAmount[] SavedUpkeep { get; private set; }

	public ResourceAmount[] ImmediateGain { get; private set; }

	public class ResourceAmount : ISerializable
	{
		public StaticString ResourceName { get; private set; }

		public float Amount { get; private set; }

		public ResourceAmount(StaticString resourceName, float amount) : this()
		{
			this.ResourceName = resourceName;
			this.Amount = amount;
		}

		private ResourceAmount()
		{
		}

		public static ResourceAmount Unpack(BinaryReader reader)
		{
			// Reads the name and then the amount, the same order that Pack writes them.
			return new ResourceAmount
			{
				ResourceName = reader.ReadString(),
				Amount = reader.ReadSingle()
			};
		}

		public void Pack(BinaryWriter writer)
		{
			// The explicit cast to string feeds the writer, and Unpack assigns the string back
			// through StaticString's implicit conversion.
			writer.Write((string)ResourceName);
			writer.Write(Amount);
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.ResourceName = serializer.SerializeAttribute("ResourceName", this.ResourceName);
			this.Amount = serializer.SerializeAttribute("Amount", this.Amount);
		}

		/// <summary>
		/// Nothing is written here because both members travel as attributes.
		/// </summary>
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}

	/// <summary>
	/// The read order must mirror Pack exactly: three enum ints, two strings, the quantity, then
	/// each array as a count followed by its entries. For example, one saved upkeep and no gains
	/// read as count 1, name, float, count 0.
	/// </summary>
	public static AuctionInstruction Unpack(BinaryReader reader)
	{
		AuctionInstruction auctionInstruction = new AuctionInstruction();
		auctionInstruction.Action = (AuctionAction)reader.ReadInt32();
		auctionInstruction.LocationType = (AuctionLocationType)reader.ReadInt32();
		auctionInstruction.Type = (AuctionType)reader.ReadInt32();
		auctionInstruction.ElementName = reader.ReadString();
		auctionInstruction.LocationName = reader.ReadString();
		auctionInstruction.Quantity = reader.ReadInt32();
		int resourceAmountCount = reader.ReadInt32();
		auctionInstruction.SavedUpkeep = new ResourceAmount[resourceAmountCount];
		for (int i = 0; i < resourceAmountCount; i++)
		{
			auctionInstruction.SavedUpkeep[i] = ResourceAmount.Unpack(reader);
		}
		// The count variable is reused for the second array after the first loop has used up its
		// entries.
		resourceAmountCount = reader.ReadInt32();
		auctionInstruction.ImmediateGain = new ResourceAmount[resourceAmountCount];
		for (int i = 0; i < resourceAmountCount; i++)
		{
			auctionInstruction.ImmediateGain[i] = ResourceAmount.Unpack(reader);
		}
		return auctionInstruction;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write((int)this.Action);
		writer.Write((int)this.LocationType);
		writer.Write((int)this.Type);
		writer.Write(this.ElementName);
		writer.Write(this.LocationName);
		writer.Write(this.Quantity);
		// The length goes ahead of the entries so that Unpack can size the array before reading.
		writer.Write(this.SavedUpkeep.Length);
		for (int i = 0; i < this.SavedUpkeep.Length; i++)
		{
			this.SavedUpkeep[i].Pack(writer);
		}
		writer.Write(this.ImmediateGain.Length);
		for (int i = 0; i < this.ImmediateGain.Length; i++)
		{
			this.ImmediateGain[i].Pack(writer);
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Only the three enums are attributes; the names, the quantity and both arrays go through
		// SerializeElements, so the two methods together cover every stored member.
		this.Action = serializer.SerializeAttribute("AuctionAction", this.Action);
		this.LocationType = serializer.SerializeAttribute("AuctionLocationType", this.LocationType);
		this.Type = serializer.SerializeAttribute("AuctionType", this.Type);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.ElementName = serializer.SerializeElement("ElementName", this.ElementName);
		this.LocationName = serializer.SerializeElement("LocationName", this.LocationName);
		this.Quantity = serializer.SerializeElement("Quantity", this.Quantity);
		this.SavedUpkeep = serializer.SerializeElement("SavedUpkeep", this.SavedUpkeep);
		this.ImmediateGain = serializer.SerializeElement("ImmediateGain", this.ImmediateGain);
	}
}
