/*
 * Defines an XML-loaded fleet action whose initiator is the fleet itself and which takes no
 * context. CheckInitiator adds an honor threshold check on the fleet's empire after the base
 * checks. BuildEntityAction wraps this definition and the fleet in a HonorFleetAction.
 * SimulationDescriptors and ZoneEffects are resolved from their reference arrays on first read and
 * cached. PostDeserialization makes sure both reference arrays exist, even if empty.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Fleet action applying honor descriptors and zone effects over time.
/// </summary>
public class HonorFleetActionDefinition : FleetActionDefinition
{
	#region Fields
	/// <summary>
	/// Lazily filled caches behind SimulationDescriptors and ZoneEffects.
	/// </summary>
	private SimulationDescriptor[] simulationDescriptors = null;
    private ZoneEffectDefinition[] zoneEffects = null;
    #endregion
    #region Constructors
    public HonorFleetActionDefinition()
	{
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	/// <summary>
	/// No context is used, which matches BuildEntityActionContext always logging an error and
	/// returning null.
	/// </summary>
	public override bool IsContextNeeded
	{
		get { return false; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

    /// <summary>
    /// Converts the HonorThresholdReference attribute string into the StaticString
    /// HonorThresholdName.
    /// </summary>
    [XmlAttribute("HonorThresholdReference")]
    public string XmlSerializableHonorThresholdReference
    {
        get
        {
            return this.HonorThresholdName;
        }
        set
        {
            this.HonorThresholdName = value;
        }
    }

    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    [XmlElement("ZoneEffectReference")]
    public XmlNamedReference[] ZoneEffectsReference { get; set; }

    [XmlAttribute("HonorCheckType")]
    public HonorThresholdDefinition.HonorCheckType CheckType { get; set; }

    [XmlAttribute("CumulateTargetDescriptorsAndZoneEffects")]
    public bool CumulateTargetDescriptorsAndZoneEffects { get; set; }



    [XmlIgnore]
    public StaticString HonorThresholdName { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] SimulationDescriptors
    {
        get
        {
            // Resolves only while the cache is null. After that, edits to
            // SimulationDescriptorReferences are not reflected.
            if (this.simulationDescriptors == null)
            {
                this.simulationDescriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
            }
            return this.simulationDescriptors;
        }
    }

    [XmlIgnore]
    public ZoneEffectDefinition[] ZoneEffects
    {
        get
        {
            if (this.zoneEffects == null)
            {
                this.zoneEffects = XmlNamedReference.GetInstancesFromXmlReferences<ZoneEffectDefinition>(this.ZoneEffectsReference, ref this.zoneEffects);
            }
            return this.zoneEffects;
        }
    }
    #endregion
    #region Methods

    /// <summary>
    /// The context is ignored, and any non-Fleet initiator yields null after logging an error.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        var fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new HonorFleetAction(entityActionID, this, fleet);
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
		return null;
	}

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        // The threshold is checked against the empire returned by the fleet's GetEmpire, not the
        // fleet itself.
        Empire empire = initiator.GetEmpire();
        Game.AssertNotNull(empire);

        if (!HonorThresholdDefinition.CheckEmpire(empire, this.HonorThresholdName, this.CheckType, failureInfos))
        {
            return false;
        }

        return true;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Missing XML elements become empty arrays, so resolution and later loops see no
        // references rather than null.
        if (this.ZoneEffectsReference == null)
        {
            this.ZoneEffectsReference = new XmlNamedReference[0];
        }
        if (this.SimulationDescriptorReferences == null)
        {
            this.SimulationDescriptorReferences = new SimulationDescriptorReference[0];
        }
    }
    #endregion
}
