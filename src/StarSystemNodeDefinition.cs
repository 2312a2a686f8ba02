/*
 * An XML-loaded definition of a star system node and its planets. The reference arrays and
 * attributes come from XML. The XmlIgnore properties resolve them into database objects on first
 * use and cache the results in private fields. Descriptors go through
 * SimulationDescriptorReference's helper with a ref cache. Anomalies and curiosities go through
 * Resolve. Each resource deposit entry looks up its deposit definition and its size descriptor in
 * their own databases.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// A hand-made star system: the descriptors of the system and, for each planet, its descriptors,
/// anomalies, curiosities and resource deposits. Applied to star system nodes by name.
/// </summary>
public class StarSystemNodeDefinition : DatatableElement
{
	private SimulationDescriptor[] systemDescriptors;

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SystemDescriptorReference")]
	public SimulationDescriptorReference[] SystemDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SystemDescriptors
	{
		get
		{
			// The cache field is passed by ref so the helper can fill it and reuse it.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SystemDescriptorReferences, ref this.systemDescriptors);
		}
	}

	[XmlElement("Planet")]
	public StarSystemNodeDefinition.PlanetDefinition[] PlanetDefinitions { get; set; }

	/// <summary>
	/// Definitions of type T named by the references; names missing from the database are skipped.
	/// </summary>
	private static T[] Resolve<T>(XmlNamedReference[] references) where T : class, IDatatableElement
	{
		if (references == null)
		{
			// A null reference array gives null, not an empty array. Callers must check for null,
			// and the property getters try again on each get.
			return null;
		}

		List<T> result = new List<T>();
		// If the database is missing, no reference resolves and an empty array is returned. For
		// example, with references [A, null, B] and B not in the database, the result is [A].
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		for (int i = 0; i < references.Length; i++)
		{
			T value;
			if (database != null && references[i] != null && database.TryGetValue(references[i].Name, out value))
			{
				result.Add(value);
			}
		}

		return result.ToArray();
	}

	public class PlanetDefinition
	{
		private SimulationDescriptor[] planetDescriptors;
		private AnomalyDefinition[] anomalyDefinitions;
		private CuriosityDefinition[] curiosityDefinitions;

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "PlanetDescriptorReference")]
		public SimulationDescriptorReference[] PlanetDescriptorReferences { get; set; }

		[XmlIgnore]
		public SimulationDescriptor[] PlanetDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.PlanetDescriptorReferences, ref this.planetDescriptors);
			}
		}

		[XmlElement("AnomalyReference")]
		public XmlNamedReference[] AnomalyReferences { get; set; }

		[XmlIgnore]
		public AnomalyDefinition[] AnomalyDefinitions
		{
			get
			{
				// A non-null result is cached for good, so an array resolved before the database
				// holds its entries stays short.
				if (this.anomalyDefinitions == null)
				{
					this.anomalyDefinitions = StarSystemNodeDefinition.Resolve<AnomalyDefinition>(this.AnomalyReferences);
				}

				return this.anomalyDefinitions;
			}
		}

		[XmlElement("CuriosityReference")]
		public XmlNamedReference[] CuriosityReferences { get; set; }

		[XmlIgnore]
		public CuriosityDefinition[] CuriosityDefinitions
		{
			get
			{
				if (this.curiosityDefinitions == null)
				{
					this.curiosityDefinitions = StarSystemNodeDefinition.Resolve<CuriosityDefinition>(this.CuriosityReferences);
				}

				return this.curiosityDefinitions;
			}
		}

		[XmlElement("ResourceDeposit")]
		public StarSystemNodeDefinition.PlanetDefinition.ResourceDepositDefinitionWithSize[] ResourceDepositDefinitionsWithSize { get; set; }

		/// <summary>
		/// A resource deposit of the planet and the descriptor giving its size.
		/// </summary>
		public class ResourceDepositDefinitionWithSize
		{
			private ResourceDepositDefinition resourceDepositionDefinition;
			private SimulationDescriptor sizeDescriptor;

			[XmlAttribute("ResourceDeposit")]
			public string ResourceDepositReference { get; set; }

			[XmlAttribute("SizeDescriptor")]
			public string SizeDescriptorReference { get; set; }

			[XmlIgnore]
			public ResourceDepositDefinition ResourceDepositionDefinition
			{
				get
				{
					// The field stays null while the lookup fails, so each get looks the name up
					// again until it is found.
					if (this.resourceDepositionDefinition == null && !string.IsNullOrEmpty(this.ResourceDepositReference))
					{
						IDatabase<ResourceDepositDefinition> database = Databases.GetDatabase<ResourceDepositDefinition>(false);
						if (database != null)
						{
							database.TryGetValue(this.ResourceDepositReference, out this.resourceDepositionDefinition);
						}
					}

					return this.resourceDepositionDefinition;
				}
			}

			[XmlIgnore]
			public SimulationDescriptor SizeDescriptor
			{
				get
				{
					// Works like the deposit lookup: a missing name or database leaves the
					// descriptor null, and the lookup is retried on the next get.
					if (this.sizeDescriptor == null && !string.IsNullOrEmpty(this.SizeDescriptorReference))
					{
						IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
						if (database != null)
						{
							database.TryGetValue(this.SizeDescriptorReference, out this.sizeDescriptor);
						}
					}

					return this.sizeDescriptor;
				}
			}
		}
	}
}
