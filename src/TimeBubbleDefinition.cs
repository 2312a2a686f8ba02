/*
 * Data-table entry for one kind of time bubble. XML supplies its base duration in turns, which
 * TimeBubble scales by game speed, and its descriptor references. These are resolved into
 * Descriptors on first read and cached. TypeDescriptor is looked up by "Class" plus the entry name
 * and kept once found. CreateTimeBubble builds the entity, and the two virtual hooks, empty here,
 * run when a bubble is created or destroyed.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;

public class TimeBubbleDefinition : DatatableElement
{
	private Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors;

	private Cyrotor.Unity.Simulation.SimulationDescriptor typeDescriptor;

	public TimeBubbleDefinition()
	{
	}

	[XmlAttribute("Duration")]
	public int Duration
	{
		get;
		protected set;
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		// The helper fills descriptors through its ref argument, so later reads return the cached
		// array.
		get { return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); }
	}


	[XmlIgnore]
	public SimulationDescriptor TypeDescriptor
	{
		get
		{
			if (this.typeDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
				Game.AssertNotNull(database);

				// For example, an entry named TimeBubbleAlpha looks up "ClassTimeBubbleAlpha". On
				// a miss the field stays null after logging, so the lookup runs again on the next
				// read.
				if (!database.TryGetValue(string.Concat("Class", this.Name), out this.typeDescriptor))
				{
					Data.LogError("Could not retrieve SimulationDescriptor 'Class{0}'", new object[] { this.Name });
				}
			}
			return this.typeDescriptor;
		}
	}

	public virtual TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
	{
		return new TimeBubble(guid, this, empire, node);
	}

	public virtual void OnBubbleCreated(TimeBubble timeBubble)
	{
	}

	public virtual void OnBubbleDestroyed(TimeBubble timeBubble)
	{
	}
}
