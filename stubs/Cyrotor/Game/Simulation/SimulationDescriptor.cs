// Stand-in for the framework's simulation descriptor: a named, typed bundle of properties and modifiers applied to objects.
namespace Cyrotor.Unity.Simulation
{
	using System;

	public class SimulationDescriptor
	{
		public SimulationDescriptor()
		{
			this.SimulationModifierDescriptors = new SimulationModifierDescriptor[0];
			this.SimulationPropertyDescriptors = new SimulationPropertyDescriptor[0];
			this.IsSerializable = true;
		}

		public SimulationDescriptor(StaticString name, StaticString type) : this()
		{
			this.Name = name;
			this.Type = type;
		}

		public bool IsSerializable { get; set; }

		public StaticString Name { get; set; }

		[System.Xml.Serialization.XmlArrayItem(ElementName = "SingleSimulationModifierDescriptor", Type = typeof(SimulationModifierDescriptors.SingleSimulationModifierDescriptor))]
		[System.Xml.Serialization.XmlArrayItem(ElementName = "BinarySimulationModifierDescriptor", Type = typeof(SimulationModifierDescriptors.BinarySimulationModifierDescriptor))]
		[System.Xml.Serialization.XmlArrayItem(typeof(SimulationModifierDescriptors.SingleSimulationModifierDescriptor), ElementName = "SimulationModifierDescriptor")]
		public SimulationModifierDescriptor[] SimulationModifierDescriptors { get; set; }

		public SimulationPropertyDescriptor[] SimulationPropertyDescriptors { get; set; }

		public StaticString Type { get; set; }

		public string XmlSerializableName
		{
			get
			{
				return (string)this.Name;
			}

			set
			{
				this.Name = value;
			}
		}

		public override string ToString()
		{
			return (string)this.Name;
		}
	}
}
