/*
 * Zone effect that works by adding its simulation descriptors to a target's simulation object and
 * removing them again. The descriptors are resolved from XML references on first use and cached.
 * Targets that are not SimulationObjectWrapper instances, or have no simulation object, are left
 * untouched by both apply and unapply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;
public class ZoneEffectDefinition_ApplyDescriptors : ZoneEffectDefinition, IDescriptorEffectProvider
{
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // Resolution happens once; with no references the property keeps returning null, and
            // both effect methods then do nothing.
            if (this.cachedDescriptors == null && this.XmlSerializableDescriptorReferences != null && this.XmlSerializableDescriptorReferences.Length > 0)
            {
                this.cachedDescriptors = XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(this.XmlSerializableDescriptorReferences, ref this.cachedDescriptors);
            }
            return this.cachedDescriptors;
        }
    }
    [XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            return "ClassGarrisonFleet";
        }
    }
    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(XmlNamedReference))]
    public XmlNamedReference[] XmlSerializableDescriptorReferences { get; private set; }
    public ZoneEffectDefinition_ApplyDescriptors()
    {
    }
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }
    public override void ApplyEffect(IEffectZoneTarget target)
    {
        SimulationObjectWrapper simulationObjectWrapper = target as SimulationObjectWrapper;
        // All descriptors are added first and the wrapper is refreshed once afterwards rather than
        // after each one.
        if (simulationObjectWrapper != null && simulationObjectWrapper.SimulationObject != null && this.Descriptors != null && this.Descriptors.Length > 0)
        {
            for (int i = 0; i < this.Descriptors.Length; i++)
            {
                simulationObjectWrapper.SimulationObject.AddDescriptor(this.Descriptors[i]);
            }
            simulationObjectWrapper.Refresh(false);
        }
    }
    public override void UnapplyEffect(IEffectZoneTarget target)
    {
        SimulationObjectWrapper simulationObjectWrapper = target as SimulationObjectWrapper;
        // Mirrors ApplyEffect, removing the same descriptor set it adds and then refreshing the
        // wrapper once.
        if (simulationObjectWrapper != null && simulationObjectWrapper.SimulationObject != null && this.Descriptors != null && this.Descriptors.Length > 0)
        {
            for (int i = 0; i < this.Descriptors.Length; i++)
            {
                simulationObjectWrapper.SimulationObject.RemoveDescriptor(this.Descriptors[i]);
            }
            simulationObjectWrapper.Refresh(false);
        }
    }
    public static readonly StaticString ZoneEffectDescriptorType = "ZoneEffect";
    private StaticString[] cachedAllowedTargetTypes;
    private SimulationDescriptor[] cachedDescriptors;
}
