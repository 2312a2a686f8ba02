// Stand-in for the framework's constant modifier: a number, or the name of a property of the same object.
namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	using System.Globalization;

	public class SingleSimulationModifierDescriptor : SimulationModifierDescriptor
	{
		public SingleSimulationModifierDescriptor()
		{
		}

		public SingleSimulationModifierDescriptor(StaticString targetPropertyName, SimulationModifierDescriptor.ModifierOperation operation, string value)
		{
			this.TargetPropertyName = targetPropertyName;
			this.Operation = operation;
			this.Value = value;
		}

		public bool IsValueFloat
		{
			get
			{
				float result;
				return float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			}
		}

		public string Value { get; set; }

		public int ValueAsStaticStringHandle
		{
			get
			{
				return string.IsNullOrEmpty(this.Value) ? 0 : new StaticString(this.Value).Handle;
			}
		}

		public float ValueAsFloat
		{
			get
			{
				float result;
				return float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
			}
		}

		public override float? ComputeValue(SimulationObject simulationObject)
		{
			float result;
			if (float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}

			if (!string.IsNullOrEmpty(this.Value) && simulationObject != null && simulationObject.HasProperty(this.Value))
			{
				return simulationObject.GetPropertyValue(this.Value);
			}

			return null;
		}
	}
}
