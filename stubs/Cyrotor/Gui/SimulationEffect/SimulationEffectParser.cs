// Stand-in for the framework's effect parser: turns simulation descriptors into effect lines (operator, value, property, scope) for tooltips.
namespace Cyrotor.Unity.Gui.SimulationEffect
{
	using System.Collections.Generic;
	using System.Globalization;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Simulation;

	public class SimulationEffectParser
	{
		protected List<StaticString> LocalDescriptorTypeException { get; set; } = new List<StaticString>();

		public void ParseSimulationDescriptor(SimulationDescriptor descriptor, ref List<EffectDescription> effectDescriptions, StaticString defaultClass, Tags ignoreContextTags = null, bool isTemporary = false, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false, int duration = 0, float valueMultiplier = 1f)
		{
			if (descriptor == null)
			{
				return;
			}

			if (effectDescriptions == null)
			{
				effectDescriptions = new List<EffectDescription>();
			}

			GuiTooltipElement tooltipElement = SimulationEffectParser.FindTooltipElement(descriptor.Name);
			if (tooltipElement != null)
			{
				if (tooltipElement.Ignore)
				{
					return;
				}

				EffectDescription overridden = (tooltipElement is GuiTemporaryEffectTooltipElement) ? this.GetEffectOverride(descriptor, (GuiTemporaryEffectTooltipElement)tooltipElement) : this.GetEffectOverride(descriptor, tooltipElement);
				if (overridden != null)
				{
					effectDescriptions.Add(overridden);
					return;
				}
			}

			if (descriptor.SimulationModifierDescriptors == null)
			{
				return;
			}

			foreach (SimulationModifierDescriptor modifierDescriptor in descriptor.SimulationModifierDescriptors)
			{
				if (modifierDescriptor == null || modifierDescriptor.TooltipHidden)
				{
					continue;
				}

				EffectDescription description = new EffectDescription();
				bool isPercent = false;
				string format = string.Empty;
				string operationType = string.Empty;
				float token = this.ComputeOperationTypeToken(modifierDescriptor.Operation, modifierDescriptor.TargetPropertyName, ref operationType, ref format, ref isPercent);
				float? value = modifierDescriptor.ComputeValue(source);
				float number = (value.HasValue ? value.Value : 0f) * valueMultiplier;
				description.Operator = (number < 0f) ? string.Empty : operationType;
				description.Value = this.ComputeReadableFloat(number, isPercent, format, token);
				description.ValueFloat = number;
				description.TargetPropertyName = modifierDescriptor.TargetPropertyName;
				description.Symbol = this.ComputePropertySymbol((string)modifierDescriptor.TargetPropertyName);
				description.Class = defaultClass;
				if (modifierDescriptor.Path != null)
				{
					string scopeType = string.Empty;
					string scopeSelector = string.Empty;
					this.GetScope(modifierDescriptor.Path, ref scopeType, ref scopeSelector, forceOn);
					description.OnTag = scopeSelector;
					description.ConditionTag = this.ComputeDuringTagString(modifierDescriptor.Path);
					description.WhereTag = this.ComputeWhereTagString(modifierDescriptor.Path);
				}

				effectDescriptions.Add(description);
			}
		}

		protected virtual EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTooltipElement tooltipElement)
		{
			return null;
		}

		protected virtual EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTemporaryEffectTooltipElement tooltipElement)
		{
			return null;
		}

		// The scope is the last step of the path: its type name and its selector text.
		protected void GetScope(SimulationPath path, ref string scopeType, ref string scopeSelector, bool forceOn)
		{
			if (path == null || path.Length == 0)
			{
				return;
			}

			string[] steps = path.ToString().Split('/');
			string last = steps[steps.Length - 1];
			int comma = last.IndexOf(',');
			scopeType = (comma < 0) ? last : last.Substring(0, comma);
			scopeSelector = (comma < 0) ? string.Empty : last.Substring(comma + 1);
		}

		protected string ComputeDuringTagString(SimulationPath path)
		{
			return SimulationEffectParser.FindPathPart(path, "During");
		}

		protected string ComputeWhereTagString(SimulationPath path)
		{
			return SimulationEffectParser.FindPathPart(path, "Where");
		}

		protected float ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation operation, StaticString propertyName, ref string operationType, ref string format, ref bool isPercent)
		{
			switch (operation)
			{
				case SimulationModifierDescriptor.ModifierOperation.Multiplication:
					operationType = "x";
					format = "#####0.##";
					return 1f;
				case SimulationModifierDescriptor.ModifierOperation.Percent:
					operationType = "+";
					format = "#####0%";
					isPercent = true;
					return 0f;
				case SimulationModifierDescriptor.ModifierOperation.Force:
					operationType = "=";
					format = "#####0.#";
					return 0f;
				default:
					operationType = "+";
					format = "#####0.#";
					return 0f;
			}
		}

		protected string ComputeReadableFloat(float value, bool isPercent, string format, float tokenValue)
		{
			if (string.IsNullOrEmpty(format))
			{
				format = isPercent ? "#####0%" : "#####0.#";
			}

			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		protected string ComputePropertySymbol(string propertyName)
		{
			return Gui.GetSymbolString((StaticString)propertyName, false, false);
		}

		private static GuiTooltipElement FindTooltipElement(StaticString name)
		{
			IDatabase<GuiTooltipElement> database = Databases.GetDatabase<GuiTooltipElement>(false);
			GuiTooltipElement element;
			if (database != null && !StaticString.IsNullOrEmpty(name) && database.TryGetValue(name, out element))
			{
				return element;
			}

			return null;
		}

		private static string FindPathPart(SimulationPath path, string key)
		{
			if (path == null)
			{
				return string.Empty;
			}

			foreach (string step in path.ToString().Split('/'))
			{
				if (step.StartsWith(key, System.StringComparison.Ordinal))
				{
					return step.Substring(key.Length).Trim('(', ')', ':');
				}
			}

			return string.Empty;
		}
	}
}
