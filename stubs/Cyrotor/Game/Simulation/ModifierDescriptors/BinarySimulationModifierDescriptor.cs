// Stand-in for the framework's two-operand modifier: (left operation right) from numbers or properties.
namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
	using System.Globalization;

	public class BinarySimulationModifierDescriptor : SimulationModifierDescriptor
	{
		public SimulationModifierDescriptor.ModifierOperation BinaryOperation { get; set; }

		public bool IsLeftValueFloat
		{
			get
			{
				return BinarySimulationModifierDescriptor.Operand(this.Left, null).HasValue;
			}
		}

		public bool IsRightValueFloat
		{
			get
			{
				return BinarySimulationModifierDescriptor.Operand(this.Right, null).HasValue;
			}
		}

		public string Left { get; set; }

		public float LeftValueAsFloat
		{
			get
			{
				return BinarySimulationModifierDescriptor.Operand(this.Left, null) ?? 0f;
			}
		}

		public int LeftValueAsStaticStringHandle
		{
			get
			{
				return string.IsNullOrEmpty(this.Left) ? 0 : new StaticString(this.Left).Handle;
			}
		}

		public string Right { get; set; }

		public int RightValueAsStaticStringHandle
		{
			get
			{
				return string.IsNullOrEmpty(this.Right) ? 0 : new StaticString(this.Right).Handle;
			}
		}

		public float RightValueAsFloat
		{
			get
			{
				return BinarySimulationModifierDescriptor.Operand(this.Right, null) ?? 0f;
			}
		}

		public override float? ComputeValue(SimulationObject simulationObject)
		{
			float? left = BinarySimulationModifierDescriptor.Operand(this.Left, simulationObject);
			float? right = BinarySimulationModifierDescriptor.Operand(this.Right, simulationObject);
			if (!left.HasValue || !right.HasValue)
			{
				return null;
			}

			switch (this.BinaryOperation)
			{
				case SimulationModifierDescriptor.ModifierOperation.Addition:
					return left.Value + right.Value;
				case SimulationModifierDescriptor.ModifierOperation.Subtraction:
					return left.Value - right.Value;
				case SimulationModifierDescriptor.ModifierOperation.Division:
					return (right.Value == 0f) ? 0f : left.Value / right.Value;
				default:
					return left.Value * right.Value;
			}
		}

		private static float? Operand(string operand, SimulationObject simulationObject)
		{
			float result;
			if (float.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}

			if (!string.IsNullOrEmpty(operand) && simulationObject != null && simulationObject.HasProperty(operand))
			{
				return simulationObject.GetPropertyValue(operand);
			}

			return null;
		}
	}
}
