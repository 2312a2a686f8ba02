// Stand-in for the framework's simulation property definition: name, base value and bounds.
namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyDescriptor
	{
		public SimulationPropertyDescriptor()
		{
			this.MinValue = float.MinValue;
			this.MaxValue = float.MaxValue;
		}

		public SimulationPropertyDescriptor(StaticString name, float baseValue) : this()
		{
			this.Name = name;
			this.BaseValue = baseValue;
		}

		public float BaseValue { get; set; }

		public SimulationPropertyComposition Composition { get; set; }

		public bool IsSealed { get; set; }

		public float MaxValue { get; set; }

		public float MinValue { get; set; }

		public StaticString Name { get; set; }

		public int NameHandle
		{
			get
			{
				return StaticString.IsNullOrEmpty(this.Name) ? 0 : this.Name.Handle;
			}
		}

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
	}
}
