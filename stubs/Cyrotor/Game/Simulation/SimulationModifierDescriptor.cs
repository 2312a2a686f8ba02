// Stand-in for the framework's simulation modifier: changes one target property of the object it applies to.
namespace Cyrotor.Unity.Simulation
{
	public abstract class SimulationModifierDescriptor
	{
		public enum ModifierOperation
		{
			Force,
			Addition,
			Subtraction,
			Multiplication,
			Division,
			Percent,
			Power
		}

		public ModifierOperation Operation { get; set; }

		public SimulationPath Path { get; set; }

		[System.Xml.Serialization.XmlAttribute("Path")]
		public string XmlSerializablePath
		{
			get
			{
				return (this.Path != null) ? this.Path.ToString() : null;
			}

			set
			{
				this.Path = string.IsNullOrEmpty(value) ? null : new SimulationPath(value);
			}
		}

		public float Priority { get; set; }

		public bool SearchValueFromPath { get; set; }

		public StaticString TargetPropertyName { get; set; }

		public bool TooltipHidden { get; set; }

		/// <summary>
		/// The value this modifier brings on the given object, or null when it can't be computed.
		/// </summary>
		public abstract float? ComputeValue(SimulationObject simulationObject);

		/// <summary>
		/// The value this modifier brings on the object it applies to (0 when it can't be computed).
		/// </summary>
		public float ComputeValue(SimulationObject simulationObject, SimulationObject sourceObject, SimulationPropertyRefreshContext refreshContext)
		{
			return this.ComputeValue(simulationObject).GetValueOrDefault();
		}

		public float Apply(float value, SimulationObject simulationObject)
		{
			float? modifierValue = this.ComputeValue(simulationObject);
			if (!modifierValue.HasValue)
			{
				return value;
			}

			switch (this.Operation)
			{
				case ModifierOperation.Force:
					return modifierValue.Value;
				case ModifierOperation.Addition:
					return value + modifierValue.Value;
				case ModifierOperation.Subtraction:
					return value - modifierValue.Value;
				case ModifierOperation.Multiplication:
					return value * modifierValue.Value;
				case ModifierOperation.Division:
					return (modifierValue.Value == 0f) ? value : value / modifierValue.Value;
				case ModifierOperation.Percent:
					return value * (1f + modifierValue.Value);
				case ModifierOperation.Power:
					return (float)System.Math.Pow(value, modifierValue.Value);
				default:
					return value;
			}
		}
	}
}
