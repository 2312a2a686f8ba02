/*
 * Defines a population trait fixed to the collection-bonus category that holds a list of items,
 * each pairing a threshold and a class with simulation descriptor references. Items can be filled
 * either by XML serialization attributes or by the custom serializer interface, and both paths go
 * through the same string-backed properties. Descriptors are resolved from the references through
 * a helper that receives the private array by ref. After loading, PostDeserialization turns a null
 * item array into an empty one and lets each item replace a null class with the empty static
 * string.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;

public class PopulationCollectionBonusTrait : PopulationTrait
{
	public class Item : IDescriptorEffectProvider, ISerializable
	{
		/// <summary>
		/// Filled by the reference helper in Descriptors through a ref parameter; as a private
		/// field it is not written by either serializer.
		/// </summary>
		private SimulationDescriptor[] descriptors;

		[XmlAttribute("Threshold")]
		public int Threshold { get; private set; }

		[XmlIgnore]
		public Cyrotor.StaticString DefaultClass { get; private set; }

		[XmlIgnore]
		public SimulationDescriptor[] Descriptors => SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);

		[XmlAttribute("Class")]
		public string XmlSerializableDefaultClass
		{
			get
			{
				return (string)DefaultClass;
			}
			set
			{
				DefaultClass = (Cyrotor.StaticString)value;
			}
		}

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

		public void OnPostDeserialize()
		{
			// After loading, DefaultClass is never null, so callers can compare it without a null
			// check.
			if (DefaultClass == null)
			{
				DefaultClass = Cyrotor.StaticString.Empty;
			}
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			Threshold = serializer.SerializeAttribute("Threshold", Threshold);
			// Goes through the string wrapper, so on read the text is converted back into a
			// StaticString by the setter.
			XmlSerializableDefaultClass = serializer.SerializeAttribute("Class", XmlSerializableDefaultClass);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			XmlSerializableSimulationDescriptorReferences = serializer.SerializeElement("SimulationDescriptor", XmlSerializableSimulationDescriptorReferences);
		}

		/// <summary>
		/// Reads Descriptors again on every loop step, so each step passes through the reference
		/// helper, not a local copy.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			int index = 0;
			while (index < Descriptors.Length)
			{
				yield return Descriptors[index];
				index++;
			}
		}
	}

	private Cyrotor.StaticString customEquivalent;

	public override Cyrotor.StaticString Category => CategoryCollectionBonusTrait;

	[XmlIgnore]
	public Cyrotor.StaticString CustomEquivalent => customEquivalent;

	[XmlAttribute("CustomEquivalent")]
	public string XmlSerializableCustomEquivalent
	{
		get
		{
			return (string)customEquivalent;
		}
		set
		{
			customEquivalent = (Cyrotor.StaticString)value;
		}
	}

	[XmlElement(Type = typeof(Item), ElementName = "CollectionBonus")]
	public Item[] Items { get; private set; }

	/// <summary>
	/// Must run after deserialization; afterwards Items is never null, and an absent
	/// CollectionBonus list leaves it as an empty array.
	/// </summary>
	public override void PostDeserialization()
	{
		if (Items != null)
		{
			for (int i = 0; i < Items.Length; i++)
			{
				Items[i].OnPostDeserialize();
			}
		}
		else
		{
			Items = new Item[0];
		}
	}
}
