// Stand-in for the framework's counting modifier: the number of children holding a descriptor type, times a value.
namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	using System.Globalization;

	public class CountSimulationModifierDescriptor : SimulationModifierDescriptor
	{
		public StaticString CountedDescriptorType { get; set; }

		public SimulationPath CountPath { get; set; }

		public bool IsValueFloat
		{
			get
			{
				float result;
				return float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			}
		}

		public string Value { get; set; }

		public float ValueAsFloat
		{
			get
			{
				float result;
				return float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
			}
		}

		public string XmlSerializableCountPath
		{
			get
			{
				return (this.CountPath != null) ? this.CountPath.ToString() : null;
			}

			set
			{
				this.CountPath = string.IsNullOrEmpty(value) ? null : new SimulationPath(value);
			}
		}

		public override float? ComputeValue(SimulationObject simulationObject)
		{
			if (simulationObject == null)
			{
				return null;
			}

			int count = 0;
			foreach (SimulationObject child in simulationObject.Children)
			{
				if (StaticString.IsNullOrEmpty(this.CountedDescriptorType) || child.GetDescriptorFromType(this.CountedDescriptorType) != null)
				{
					count++;
				}
			}

			float factor;
			if (!float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
			{
				factor = 1f;
			}

			return count * factor;
		}
	}
}
