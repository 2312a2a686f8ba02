// Stand-in for the framework's simulation: the context a property refresh runs in, one per context index.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyRefreshContext
	{
		private static readonly Dictionary<int, SimulationPropertyRefreshContext> contexts = new Dictionary<int, SimulationPropertyRefreshContext>();

		private SimulationPropertyRefreshContext(int contextIndex)
		{
			this.ContextIndex = contextIndex;
		}

		public int ContextIndex { get; private set; }

		public static SimulationPropertyRefreshContext GetContext(int contextIndex)
		{
			SimulationPropertyRefreshContext context;
			if (!SimulationPropertyRefreshContext.contexts.TryGetValue(contextIndex, out context))
			{
				context = new SimulationPropertyRefreshContext(contextIndex);
				SimulationPropertyRefreshContext.contexts.Add(contextIndex, context);
			}
			return context;
		}

		/// <summary>
		/// Walks the children that compose the property on the object (as Refresh does), with each child's value.
		/// </summary>
		public void CompositionProcess(SimulationProperty property, SimulationObject simulationObject, Action<SimulationObject, float> action)
		{
			if (property.PropertyDescriptor == null || property.PropertyDescriptor.Composition == SimulationPropertyComposition.None)
			{
				return;
			}

			foreach (SimulationObject child in simulationObject.Children)
			{
				if (child.HasProperty(property.Name))
				{
					action(child, child.GetPropertyValue(property.Name));
				}
			}
		}

		/// <summary>
		/// Walks the modifiers that target the property on the object, in the order Refresh applies them, with what each brings
		/// (the forced value for a Force, else the change it makes).
		/// </summary>
		public void Process(SimulationProperty property, SimulationObject simulationObject, Action<SimulationModifierProvider, int, float> action)
		{
			float value = property.BaseValue;
			if (property.PropertyDescriptor != null && property.PropertyDescriptor.Composition == SimulationPropertyComposition.Sum)
			{
				foreach (SimulationObject child in simulationObject.Children)
				{
					value += child.GetPropertyValue(property.Name);
				}
			}

			foreach (SimulationDescriptor descriptor in simulationObject.Descriptors)
			{
				if (descriptor.SimulationModifierDescriptors == null)
				{
					continue;
				}

				SimulationDescriptorHolder holder = new SimulationDescriptorHolder(descriptor, simulationObject);
				foreach (SimulationModifierDescriptor modifier in descriptor.SimulationModifierDescriptors)
				{
					if (modifier == null || modifier.TargetPropertyName != property.Name)
					{
						continue;
					}

					float next = modifier.Apply(value, simulationObject);
					float intermediate = (modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Force) ? next : next - value;
					action(new SimulationModifierProvider(holder, modifier), 0, intermediate);
					value = next;
				}
			}
		}
	}
}
