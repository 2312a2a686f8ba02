/*
 * Turns simulation descriptors and property modifiers into EffectDescription entries for tooltips.
 * ParseDescriptorEffectProvider reads optional ignore tags, a duration and a value multiplier from
 * a provider's extra interfaces, then passes each descriptor to the base parser.
 * ParseSimulationPropertyModifiers builds a per-source summary of one property: first the base
 * value and Sum-composition children, then each modifier through a refresh-context callback. It
 * then drops sources outranked by the highest Force priority and emits one description per
 * remaining source. The GetEffectOverride overloads build descriptions from tooltip override text
 * plus the first modifier's target property and path scope.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using UnityEngine;

public class SimulationEffectParser : Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser
  {
    public static readonly StaticString IgnoreTooltipHidden = (StaticString) "IgnoreTooltipHidden";

    /// <summary>
    /// Descriptor type used to group Sum-composition children by their class name.
    /// </summary>
    private static readonly StaticString ClassTitle = (StaticString) "Class";

    public void ParseDescriptorEffectProvider(IDescriptorEffectProvider descriptorEffectProvider, ref List<EffectDescription> effectDescriptions, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false)
    {
      // A null provider only logs a warning, and a null descriptor list returns silently.
      // Providers lacking the optional interfaces default to no ignore tags, a duration of 0 and a
      // multiplier of 1.
      if (descriptorEffectProvider == null)
      {
        Gui.LogWarning("Invalid null descriptor effect provider.");
      }
      else
      {
        IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
        if (descriptors == null)
          return;
        IDescriptorEffectProviderExtended effectProviderExtended = descriptorEffectProvider as IDescriptorEffectProviderExtended;
        Tags ignoreContextTags = effectProviderExtended != null ? effectProviderExtended.IgnoreContextTags : (Tags) null;
        IDescriptorEffectProviderWithDuration providerWithDuration = descriptorEffectProvider as IDescriptorEffectProviderWithDuration;
        int duration = providerWithDuration != null ? providerWithDuration.Duration : 0;
        IDescriptorEffectMultiplierProvider effectMultiplierProvider = descriptorEffectProvider as IDescriptorEffectMultiplierProvider;
        float valueMultiplier = effectMultiplierProvider != null ? effectMultiplierProvider.ValueMultiplier : 1f;
        this.ParseSimulationDescriptors(descriptors, ref effectDescriptions, descriptorEffectProvider.DefaultClass, ignoreContextTags, source, isContextTheSource, forceOn, duration, valueMultiplier);
      }
    }

    public void ParseSimulationDescriptors(IEnumerable<SimulationDescriptor> descriptors, ref List<EffectDescription> effectDescriptions, StaticString defaultClass, Tags ignoreContextTags = null, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false, int duration = 0, float valueMultiplier = 1f)
    {
      foreach (SimulationDescriptor descriptor in descriptors)
        this.ParseSimulationDescriptor(descriptor, ref effectDescriptions, defaultClass, ignoreContextTags, false, source, isContextTheSource, forceOn, duration, valueMultiplier);
    }

    public void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false)
    {
      // Nothing is added when the source is null, the property is missing, or the property's
      // tooltip element is marked Ignore. The tooltip element can also force percent formatting.
      if (propertySource == null)
        return;
      SimulationProperty property = propertySource.GetProperty(propertyName);
      if (property == null)
        return;
      bool forcePercent = false;
      ExtendedGuiElement guiElementFromHandle = Gui.GetExtendedGuiElement(propertyName);
      if (guiElementFromHandle != null && guiElementFromHandle.TooltipElement != null)
      {
        if (guiElementFromHandle.TooltipElement.Ignore)
          return;
        forcePercent = guiElementFromHandle.TooltipElement.Percent;
      }
      SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(-1);
      // Maps a source name to its accumulated contribution. Entries from the base value and
      // composition are seeded before the modifiers run.
      Dictionary<string, SimulationEffectParser.TemporaryModifierData> valueByClasses = new Dictionary<string, SimulationEffectParser.TemporaryModifierData>();
      // Negative infinity means no Force modifier has been seen. Any Force raises this value and
      // enables the pruning step below.
      float maximumForcePriority = float.NegativeInfinity;
      this.ParseBaseValueAndCompound(propertySource, property, context, valueByClasses);
      // Runs once per modifier. A modifier whose priority is below its source's ForcePriority is
      // ignored. A Force at a priority above the source's MaxPriority replaces the value; any
      // other modifier adds to it. Example: add 5 at priority 0 gives 5, Force 10 at priority 2
      // gives 10, add 3 at priority 1 is ignored, and add 3 at priority 2 gives 13.
      Action<SimulationModifierProvider, int, float> action = (Action<SimulationModifierProvider, int, float>) ((provider, pathIndex, intermediateValue) =>
      {
        SimulationModifierDescriptor modifierDescriptor = provider.ModifierDescriptor;
        if (modifierDescriptor.TooltipHidden)
          return;
        string sourceName;
        string sourceClass;
        this.GetSource(provider, propertySource, pathIndex, out sourceName, out sourceClass);
        if (!valueByClasses.ContainsKey(sourceName))
          valueByClasses.Add(sourceName, new SimulationEffectParser.TemporaryModifierData(sourceClass, 0.0f));
        float priority = modifierDescriptor.Priority;
        if (!((double) priority >= (double) valueByClasses[sourceName].ForcePriority))
          return;
        if (modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Force)
        {
          maximumForcePriority = Math.Max(maximumForcePriority, priority);
          valueByClasses[sourceName].ForcePriority = priority;
          if ((double) priority > (double) valueByClasses[sourceName].MaxPriority)
            valueByClasses[sourceName].Value = intermediateValue;
          else
            valueByClasses[sourceName].Value += intermediateValue;
        }
        else
          valueByClasses[sourceName].Value += intermediateValue;
        valueByClasses[sourceName].Source = sourceName;
        valueByClasses[sourceName].MaxPriority = Math.Max(priority, valueByClasses[sourceName].MaxPriority);
      });
      context.Process(property, propertySource, action);
      // Sources whose highest priority is below the top Force priority are removed. Base and
      // composition entries keep MaxPriority at float.MinValue unless a modifier also hit them, so
      // any Force removes them.
      if (!float.IsNegativeInfinity(maximumForcePriority))
      {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        List<string> stringList = new List<string>();
        foreach (KeyValuePair<string, SimulationEffectParser.TemporaryModifierData> keyValuePair in valueByClasses)
        {
          if ((double) keyValuePair.Value.MaxPriority < (double) maximumForcePriority)
            stringList.Add(keyValuePair.Key);
        }
        for (int index = 0; index < stringList.Count; ++index)
          valueByClasses.Remove(stringList[index]);
      }
      this.GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
    }

    protected override EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTooltipElement tooltipElement)
    {
      Gui.AssertNotNull((object) descriptor);
      Gui.AssertNotNull((object) tooltipElement);
      EffectDescription description = new EffectDescription();
      // A custom turn duration is scaled by the game speed and rounded up: 3 turns at a multiplier
      // of 1.5 gives 4.5, shown as 5. Without a player empire, the raw duration is shown.
      if (tooltipElement.CustomTurnDuration > 0)
      {
        if (Gui.PlayerEmpire != null)
        {
          int turnDuration = (int) Math.Ceiling((double) (tooltipElement.CustomTurnDuration * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
          description.Override = Gui.Localize(tooltipElement.EffectOverride, (object) turnDuration.ToString());
        }
        else
          description.Override = Gui.Localize(tooltipElement.EffectOverride, (object) tooltipElement.CustomTurnDuration.ToString());
      }
      else
        description.Override = Gui.Localize(tooltipElement.EffectOverride);
      // The target property comes from the override text if one is given, otherwise from the first
      // modifier. Scope, condition and where tags come from the first modifier's path only.
      if (descriptor.SimulationModifierDescriptors != null && descriptor.SimulationModifierDescriptors.Length > 0)
      {
        if (!string.IsNullOrEmpty(tooltipElement.TargetPropertyNameOverride))
          description.TargetPropertyName = (StaticString) tooltipElement.TargetPropertyNameOverride;
        else
          description.TargetPropertyName = descriptor.SimulationModifierDescriptors[0].TargetPropertyName;
        SimulationPath path = descriptor.SimulationModifierDescriptors[0].Path;
        if (path != null)
        {
          string scopeType = string.Empty;
          string scopeSelector = string.Empty;
          this.GetScope(path, ref scopeType, ref scopeSelector, false);
          description.OnTag = (StaticString) scopeSelector;
          description.ConditionTag = (StaticString) this.ComputeDuringTagString(path);
          description.WhereTag = (StaticString) this.ComputeWhereTagString(path);
        }
      }
      return description;
    }

    protected override EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTemporaryEffectTooltipElement tooltipElement)
    {
      Gui.AssertNotNull((object) descriptor);
      Gui.AssertNotNull((object) tooltipElement);
      EffectDescription description = new EffectDescription();
      // An empty temporary effect name returns a description with no fields set.
      if (!string.IsNullOrEmpty(tooltipElement.TemporaryEffectName))
      {
        TemporaryEffectDefinition destinationValue;
        if (Databases.GetDatabase<TemporaryEffectDefinition>(false).TryGetValue((StaticString) tooltipElement.TemporaryEffectName, out destinationValue))
        {
          if (Gui.PlayerEmpire != null)
            description.Override = Gui.Localize(tooltipElement.EffectOverride, (object) destinationValue.GetDuration(Gui.PlayerEmpire));
          else
            description.Override = Gui.Localize(tooltipElement.EffectOverride, (object) destinationValue.Duration);
          // Only the first descriptor that has modifiers supplies the target property and tags;
          // the loop stops there.
          foreach (SimulationDescriptor descriptor1 in destinationValue.GetDescriptors())
          {
            if (descriptor1.SimulationModifierDescriptors != null && descriptor1.SimulationModifierDescriptors.Length > 0)
            {
              description.TargetPropertyName = descriptor1.SimulationModifierDescriptors[0].TargetPropertyName;
              SimulationPath path = descriptor1.SimulationModifierDescriptors[0].Path;
              if (path != null)
              {
                string scopeType = string.Empty;
                string scopeSelector = string.Empty;
                this.GetScope(path, ref scopeType, ref scopeSelector, false);
                description.OnTag = (StaticString) scopeSelector;
                description.ConditionTag = (StaticString) this.ComputeDuringTagString(path);
                description.WhereTag = (StaticString) this.ComputeWhereTagString(path);
              }
              break;
            }
          }
        }
        else
        {
          Diagnostics.LogWarning("Didn't find Temporary Effect named : " + tooltipElement.TemporaryEffectName);
          // An unknown effect name still yields text, with "-" in place of the duration.
          description.Override = Gui.Localize(tooltipElement.EffectOverride, (object) "-");
        }
      }
      return description;
    }

    private void ParseBaseValueAndCompound(SimulationObject propertySource, SimulationProperty property, SimulationPropertyRefreshContext propertyRefreshContext, Dictionary<string, SimulationEffectParser.TemporaryModifierData> valueByClasses)
    {
      SimulationPropertyDescriptor propertyDescriptor = property.PropertyDescriptor;
      // Only a positive base value becomes an entry, keyed by the property's own name.
      // GenerateEffectDescriptionFromSummary recognizes that key and gives the entry no From text.
      if ((double) property.BaseValue > 0.0)
      {
        string stringFromHandle = StaticString.GetStringFromHandle(propertyDescriptor.NameHandle);
        valueByClasses[stringFromHandle] = new SimulationEffectParser.TemporaryModifierData(stringFromHandle, property.BaseValue);
      }
      if (propertyDescriptor.Composition == SimulationPropertyComposition.None)
        return;
      Action<SimulationObject, float> action = (Action<SimulationObject, float>) ((child, intermediateValue) =>
      {
        // Only Sum composition adds child values. Each child is grouped under the name of its
        // Class descriptor, and children without one are logged and skipped.
        if (propertyDescriptor.Composition != SimulationPropertyComposition.Sum)
          return;
        string descriptorName = (string) child.GetDescriptorNameFromType(SimulationEffectParser.ClassTitle);
        if (string.IsNullOrEmpty(descriptorName))
        {
          Gui.LogWarning("'{0}' has no SimulationDescriptor of type 'Class' and thus cannot be used for Sum composition effect parsing", (object) child.Name);
          return;
        }
        if (!valueByClasses.ContainsKey(descriptorName))
          valueByClasses[descriptorName] = new SimulationEffectParser.TemporaryModifierData(descriptorName, 0.0f);
        valueByClasses[descriptorName].Value += intermediateValue;
      });
      propertyRefreshContext.CompositionProcess(property, propertySource, action);
    }

    private void GenerateEffectDescriptionFromSummary(StaticString propertyName, List<EffectDescription> effectDescriptions, Dictionary<string, SimulationEffectParser.TemporaryModifierData> valueByClasses, bool invertOperation, bool forcePercent)
    {
      // Emits one description per summary entry. The operator token comes from an Addition
      // operation on the property.
      foreach (KeyValuePair<string, SimulationEffectParser.TemporaryModifierData> keyValuePair in valueByClasses)
      {
        EffectDescription description = new EffectDescription();
        bool isPercent = false;
        string format = string.Empty;
        string operationType = string.Empty;
        float tokenValue = this.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Addition, propertyName, ref operationType, ref format, ref isPercent);
        description.Operator = operationType;
        float effectValue = keyValuePair.Value.Value;
        // An inverted operation negates the value before formatting.
        if (invertOperation)
          effectValue = -keyValuePair.Value.Value;
        if (forcePercent)
          format = "#####0%";
        description.Value = this.ComputeReadableFloat(effectValue, isPercent, format, tokenValue);
        description.ValueFloat = effectValue;
        description.Operator = operationType;
        // Negative values drop the operator because the formatted number already carries its sign.
        if ((double) effectValue < 0.0)
          description.Operator = string.Empty;
        if (description == null || string.IsNullOrEmpty(description.Value))
          continue;
        description.Symbol = this.ComputePropertySymbol((string) propertyName);
        // A source other than the property itself is named in From through its localized alternate
        // title.
        if ((StaticString) keyValuePair.Value.Source != propertyName)
          description.From = AgeLocalizer.Instance.LocalizeString(Gui.GetAltTitle((StaticString) keyValuePair.Value.Source), (object) null);
        effectDescriptions.Add(description);
      }
    }

    /// <summary>
    /// Starts with the descriptor's type and name. When the modifier belongs to the property's own
    /// object, or takes its value from the path, a string-valued operand replaces both as the
    /// source. For a binary modifier this is the left operand. An excepted descriptor type, or path
    /// tags that fail at pathIndex, keep the defaults.
    /// </summary>
    private void GetSource(SimulationModifierProvider provider, SimulationObject propertySource, int pathIndex, out string sourceName, out string sourceClass)
    {
      SimulationDescriptorHolder descriptorHolder = provider.DescriptorHolder;
      SimulationModifierDescriptor modifierDescriptor = provider.ModifierDescriptor;
      SimulationDescriptor descriptor = descriptorHolder.Descriptor;
      sourceClass = (string) descriptor.Type;
      sourceName = (string) descriptor.Name;
      if (descriptorHolder.Context == propertySource || modifierDescriptor.SearchValueFromPath)
      {
        if (this.LocalDescriptorTypeException != null)
        {
          StaticString type = descriptor.Type;
          for (int index = 0; index < this.LocalDescriptorTypeException.Count; ++index)
          {
            if (this.LocalDescriptorTypeException[index] == type)
              return;
          }
        }
        if (modifierDescriptor.Path.Length > 0 && !modifierDescriptor.Path.ValidateTagsAt(propertySource.Tags, pathIndex))
          return;
        if (modifierDescriptor is SingleSimulationModifierDescriptor)
        {
          SingleSimulationModifierDescriptor modifierDescriptor1 = modifierDescriptor as SingleSimulationModifierDescriptor;
          if (!modifierDescriptor1.IsValueFloat)
          {
            sourceClass = StaticString.GetStringFromHandle(modifierDescriptor1.ValueAsStaticStringHandle);
            sourceName = sourceClass;
          }
        }
        else if (modifierDescriptor is BinarySimulationModifierDescriptor)
        {
          BinarySimulationModifierDescriptor modifierDescriptor1 = modifierDescriptor as BinarySimulationModifierDescriptor;
          if (!modifierDescriptor1.IsLeftValueFloat)
          {
            sourceClass = StaticString.GetStringFromHandle(modifierDescriptor1.LeftValueAsStaticStringHandle);
            sourceName = sourceClass;
          }
        }
      }
      // The early returns above also skip this step. A ClassPopulationPlanet descriptor is renamed
      // after the context's population planet class descriptor, or a warning is logged if none
      // exists.
      if (!(descriptor.Name == (StaticString) "ClassPopulationPlanet"))
        return;
      SimulationDescriptor descriptorFromType = descriptorHolder.Context.GetDescriptorFromType(PopulationPlanet.SimulationClass);
      if (descriptorFromType != null)
      {
        sourceClass = (string) descriptorFromType.Name;
        sourceName = sourceClass;
      }
      else
        Diagnostics.LogWarning("Couldn't find descriptor of type {0} on {1}", (object) sourceName, (object) descriptorHolder.Context);
    }

    /// <summary>
    /// Mutable per-source accumulator. Both priorities start at float.MinValue, so the first
    /// modifier of any priority passes the force filter and sets MaxPriority.
    /// </summary>
    private class TemporaryModifierData
    {
      public TemporaryModifierData(string source, float value)
      {
        this.Source = source;
        this.Value = value;
        this.MaxPriority = float.MinValue;
        this.ForcePriority = float.MinValue;
      }

      public string Source { get; set; }

      public float Value { get; set; }

      public float MaxPriority { get; set; }

      public float ForcePriority { get; set; }
    }
  }
