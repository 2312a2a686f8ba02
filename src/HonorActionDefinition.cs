/*
 * Defines an XML-loaded empire action that targets a fleet or colonized star system owned by the
 * initiating empire. CheckInitiator checks the empire against an honor threshold. CheckContext
 * resolves the GUID context to an entity, checks its owner and its kind against AllowedTargets,
 * and then evaluates PrerequisitesOnTarget. BuildEntityAction resolves the target the same way and
 * picks the fleet, star-system or generic action class. Descriptor and zone-effect references are
 * turned into definitions on first read and cached. PostDeserialization guarantees the
 * prerequisite array that CheckTarget loops over is never null.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Empire action applying honor descriptors and zone effects on one of the empire's fleets or colonized star systems.
/// </summary>
public class HonorActionDefinition : EmpireActionDefinition
{
	#region Fields
	private HonorThresholdDefinition honorThresholdDefinition = null;

	/// <summary>
	/// Caches for DescriptorsOnTarget and ZoneEffectsOnTarget, filled from the XML reference arrays
	/// on first read of each property.
	/// </summary>
	private SimulationDescriptor[] cachedDescriptorsOnTarget;
	private ZoneEffectDefinition[] cachedZoneEffectsOnTarget;
	#endregion

	#region Properties
	/// <summary>
	/// Not serialized itself; XmlSerializableHonorThresholdReference fills it from the
	/// HonorThresholdReference attribute.
	/// </summary>
	[XmlIgnore]
	public StaticString HonorThresholdName { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] DescriptorsOnTarget
	{
		get
		{
			// A null cache triggers another resolution attempt on the next read. Once the cache is
			// non-null, later changes to DescriptorsOnTargetReference are not picked up.
			if (this.cachedDescriptorsOnTarget == null)
			{
				this.cachedDescriptorsOnTarget = XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(this.DescriptorsOnTargetReference, ref this.cachedDescriptorsOnTarget);
			}
			return this.cachedDescriptorsOnTarget;
		}
	}

	[XmlIgnore]
	public ZoneEffectDefinition[] ZoneEffectsOnTarget
	{
		get
		{
			// Same lazy caching as DescriptorsOnTarget, using ZoneEffectsOnTargetReference as the
			// source.
			if (this.cachedZoneEffectsOnTarget == null)
			{

				this.cachedZoneEffectsOnTarget = XmlNamedReference.GetInstancesFromXmlReferences<ZoneEffectDefinition>(ZoneEffectsOnTargetReference, ref this.cachedZoneEffectsOnTarget);
			}
			return this.cachedZoneEffectsOnTarget;
		}
	}

	[XmlAttribute("Duration", typeof(int))]
	public int Duration { get; set; }

	/// <summary>
	/// Type of check done for the honor threshold.
	/// </summary>
	[XmlAttribute("HonorCheckType", typeof(HonorThresholdDefinition.HonorCheckType))]
	public HonorThresholdDefinition.HonorCheckType CheckType { get; set; }

    /// <summary>
    /// Reference to the honor threshold
    /// </summary>
    [XmlAttribute("HonorThresholdReference", typeof(string))]
    public string XmlSerializableHonorThresholdReference
    {
        // Converts between the XML string and the StaticString property through the implicit
        // conversions StaticString has with string.
        get
        {
            return this.HonorThresholdName;
        }
        set
        {
            this.HonorThresholdName = value;
        }
    }

	/// <summary>
	/// Specifies which kind of entities can be target of the HAction.
	/// </summary>
	[XmlElement("AllowedTarget", typeof(HonorActionTarget))]
	public HonorActionTarget[] AllowedTargets { get; set; }
    /// <summary>
    /// Specifies if all the  cumulated effects targeted by descriptors and switch on zone effect should be cumulated together or add only the highest.
    /// </summary>
    [XmlAttribute("CumulateTargetDescriptorsAndZoneEffects", typeof(bool))]
    public bool CumulateTargetDescriptorsAndZoneEffects { get; set; }

    /// <summary>
    /// Prerequisite directly on the GameEntity target.
    /// </summary>
    [XmlArray("PrerequisitesOnTarget")]
    [XmlArrayItem("InterpreterPrerequisite", typeof(InterpreterPrerequisite))]
    [XmlArrayItem("PathPrerequisite", typeof(PathPrerequisite))]
    public Prerequisite[] PrerequisitesOnTarget { get; set; }

    /// <summary>
    /// The list of simulation descriptors applied on the target directly.
    /// </summary>
    [XmlArray("DescriptorsOnTarget")]
    [XmlArrayItem("SimulationDescriptorReference", typeof(XmlNamedReference))]
    public XmlNamedReference[] DescriptorsOnTargetReference { get; set; }

    /// <summary>
    /// The list of zone effects applied on the target.
    /// </summary>
    [XmlArray("ZoneEffectsOnTarget")]
    [XmlArrayItem("ZoneEffectReference", typeof(XmlNamedReference))]
    public XmlNamedReference[] ZoneEffectsOnTargetReference { get; set; }
	#endregion

	#region Methods
	/// <summary>
	/// This action needs to be handled over time, hence TRUE.
	/// </summary>
	public override bool ActionOverTime
	{
		get { return true; }
	}

	/// <summary>
	/// This action needs a context, hence TRUE.
	/// </summary>
	public override bool IsContextNeeded
	{
		get { return true; }
	}

	/// <summary>
	/// This action do not know how to find a proper context based on a name only, hence FALSE.
	/// </summary>
	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	/// <summary>
	/// Resolves the target again rather than trusting the context. The returned action class
	/// therefore follows the same ownership and AllowedTargets rules as CheckContext.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		IGameEntity target = this.ExtractEntityFromContext(initiator, context);
		if (target == null)
		{
			Game.LogError("Cannot build honor action {0}, the context is invalid.", this.Name);
		}

		// A fleet carrying a juggernaut is still a Fleet, so it also gets HonorActionOnFleet;
		// HasJuggernaut only matters for the AllowedTargets check.
		if (target is Fleet)
		{
			return new HonorActionOnFleet(entityActionID, this, initiator.GetEmpire(), context);
		}
		else if (target is ColonizedStarSystem)
		{
			return new HonorActionOnColonizedStarSystem(entityActionID, this, initiator.GetEmpire(), context);
		}

		// Reached when the target is neither a Fleet nor a ColonizedStarSystem, which includes a
		// context that failed to resolve.
		return new HonorAction(entityActionID, this, initiator.GetEmpire(), context);
	}

	/// <summary>
	/// The first parameter may be a GameEntityGUID, an entity or a raw ulong, and each becomes a
	/// GUID context. For example, passing a Fleet instance keeps only its GUID, so the entity is
	/// looked up again from the repository at check and build time.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters[0] is GameEntityGUID)
		{
			return new EntityActionContext_GUID((GameEntityGUID)parameters[0]);
		}
		else if (parameters[0] is IGameEntity)
		{
			return new EntityActionContext_GUID((parameters[0] as IGameEntity).GUID);
		}
		else if (parameters[0] is ulong)
		{
			return new EntityActionContext_GUID((GameEntityGUID)(ulong)parameters[0]);
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.");
		return null;
	}

    /// <summary>
    /// Only SimulationObjectWrapper targets can have prerequisites evaluated. Prerequisites are
    /// checked in array order, and the first failing one is added to failureInfos before the method
    /// returns false. An empty array passes.
    /// </summary>
    public bool CheckTarget(IGameEntity target, List<FailureInfo> failureInfos = null)
    {
        var simulationTarget = target as SimulationObjectWrapper;
        if (simulationTarget == null)
        {
            FailureInfo.Add(FailureFlags.ErrorInvalidContext, failureInfos);
            return false;
        }

        PrerequisiteContext prerequisiteContext = this.SetupPrerequisiteContext(simulationTarget);

        // The prerequisite context is locked and set up again inside the lock before the loop
        // evaluates against it.
        lock (prerequisiteContext)
        {
            prerequisiteContext = this.SetupPrerequisiteContext(simulationTarget);
            // Iterates without a null check because PostDeserialization replaces a missing list
            // with an empty array.
            for (int i = 0; i < this.PrerequisitesOnTarget.Length; i++)
            {
                Prerequisite prerequisite = this.PrerequisitesOnTarget[i];
                if (!PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite))
                {
                    FailureInfo.Add(prerequisite, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// All conditions must hold. For example, a target whose effect zone radius is 0 returns false
    /// even when zone effects are configured. Reading ZoneEffectsOnTarget here may trigger its lazy
    /// resolution.
    /// </summary>
    public bool CanApplyZoneEffectOnTarget(IGameEntity target)
    {
        var effectZoneProvider = target as IEffectZoneProvider;

        return (effectZoneProvider != null
            && effectZoneProvider.EffectZone != null
            && effectZoneProvider.EffectZone.EffectZoneRadius > 0
            && this.ZoneEffectsOnTarget != null
            && this.ZoneEffectsOnTarget.Length > 0);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A definition with no PrerequisitesOnTarget element gets an empty array, so CheckTarget
        // treats it as having no prerequisites.
        if (this.PrerequisitesOnTarget == null)
        {
            this.PrerequisitesOnTarget = new Prerequisite[0];
        }
    }

    /// <summary>
    /// Order matters: base checks first, then target resolution, then target prerequisites. A
    /// target that is missing, foreign-owned or of a kind not allowed is reported as
    /// ErrorInvalidContext.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        IGameEntity target = this.ExtractEntityFromContext(initiator, context);
        if (target == null)
        {
            FailureInfo.Add(FailureFlags.ErrorInvalidContext, failureInfos);
            return false;
        }

        if (!this.CheckTarget(target, failureInfos))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// After the base checks, the initiator is expected to be the Empire itself (asserted), unlike
    /// BuildEntityAction, which goes through GetEmpire.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        var empire = initiator as Empire;
        Game.AssertNotNull(empire);

        if (!HonorThresholdDefinition.CheckEmpire(empire, this.HonorThresholdName, this.CheckType, failureInfos))
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Returns null when the context is not GUID-based, the GUID is unknown, the entity belongs to
	/// another empire, the entity is neither a system nor a fleet, or its kind is not in
	/// AllowedTargets.
	/// </summary>
	private IGameEntity ExtractEntityFromContext(IEntityActionInitiator initiator, EntityActionContext context)
	{
		var contextAsGUID = context as EntityActionContext_GUID;
		if (contextAsGUID == null)
		{
			return null;
		}

		IGameEntity target = null;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		if (!gameEntityRepositoryService.TryGetValue(contextAsGUID.GUID, out target))
		{
			return null;
		}

		Empire initiatorEmpire = initiator.GetEmpire();
		// This initial value is overwritten in every branch that reaches the AllowedTargets check.
		HonorActionDefinition.HonorActionTarget targetType = HonorActionDefinition.HonorActionTarget.ColonizedStarSystem;
		if (target is ColonizedStarSystem)
		{
			ColonizedStarSystem colonizedStarSystem = (target as ColonizedStarSystem);
			if (colonizedStarSystem.Empire != initiator.GetEmpire())
			{
				return null;
			}
			targetType = HonorActionDefinition.HonorActionTarget.ColonizedStarSystem;
		}
		else if (target is Fleet)
		{
			Fleet fleet = (target as Fleet);
			if (fleet.Empire != initiator.GetEmpire())
			{
				return null;
			}

			// A juggernaut fleet is classified only as Juggernaut. With AllowedTargets = {Fleet},
			// such a fleet is rejected, and listing Juggernaut is needed to allow it.
			if (fleet.HasJuggernaut)
			{
				targetType = HonorActionDefinition.HonorActionTarget.Juggernaut;
			}
			else
			{
				targetType = HonorActionDefinition.HonorActionTarget.Fleet;
			}

		}
		else
		{
			return null;
		}

		// AllowedTargets must be non-null here, since Array.Exists throws on a null array.
		if (Array.Exists(this.AllowedTargets, type => targetType == type) == false)
		{
			return null;
		}

		return target;
	}

	#endregion
	#region Nested Type

	/// <summary>
	/// Defines the kinds of target of this honor actions.
	/// </summary>
	public enum HonorActionTarget
	{
		/// <summary>
		/// Fleet (no juggernaut).
		/// </summary>
		Fleet,

		/// <summary>
		/// ColonizedStarSystem.
		/// </summary>
		ColonizedStarSystem,

		/// <summary>
		/// Fleet with juggernaut.
		/// </summary>
		Juggernaut
	}
	#endregion
}
