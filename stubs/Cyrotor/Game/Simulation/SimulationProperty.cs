// Stand-in for the framework's simulation property: a named base value and its computed value.
namespace Cyrotor.Unity.Simulation
{
	public class SimulationProperty
	{
		public SimulationProperty(StaticString name, float baseValue)
		{
			this.Name = name;
			this.BaseValue = baseValue;
			this.Value = baseValue;
			this.PropertyDescriptor = new SimulationPropertyDescriptor(name, baseValue) { MinValue = float.NegativeInfinity, MaxValue = float.PositiveInfinity };
		}

		public SimulationProperty(SimulationPropertyDescriptor propertyDescriptor) : this(propertyDescriptor.Name, propertyDescriptor.BaseValue)
		{
			this.PropertyDescriptor = propertyDescriptor;
		}

		public float BaseValue { get; set; }

		public StaticString Name { get; private set; }

		public SimulationPropertyDescriptor PropertyDescriptor { get; private set; }

		public float Value { get; set; }

		public override string ToString()
		{
			return string.Format("{0}={1}", this.Name, this.Value);
		}
	}
}
