/*
 * Base definition, loaded from XML, for diplomatic actions that a major Empire performs toward a
 * minor empire through an EntityActionContext_EmpireWithRelation. It builds that context from a
 * MinorEmpire or its GUID, and builds a plain EmpireDiplomaticAction. Checks run in layers:
 * CanBeExecuted refuses dead or integrated minors and, when a Discard flag appears, failed
 * diplomacy prerequisites. It then clears those failures, defers to the base checks and finally
 * checks minor-luxury costs. CheckContext refuses invaded home systems and any prerequisite
 * failure. Luxury costs are template copies initialized per minor faction and are appended after
 * the base costs by GetAllCosts.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
#endregion

[XmlRoot("EmpireDiplomaticAction")]
[XmlType("EmpireDiplomaticAction")]
public class EmpireDiplomaticActionDefinition : EmpireActionDefinition
{
    #region Constructors
    public EmpireDiplomaticActionDefinition()
        : base()
    { }
    #endregion

    #region Xml Serialization
    /// <summary>
    /// XmlIgnore keeps these fixed values out of XML; subclasses such as timed actions override
    /// ActionOverTime to true.
    /// </summary>
    [XmlIgnore()]
    public override bool ActionOverTime
    {
        get { return false; }
    }

    [XmlIgnore()]
    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    [XmlIgnore()]
    public override bool IsContextNeeded
    {
        get { return true; }
    }

    /// <summary>
    /// Kept as a plain string read from XML; this class does not interpret it.
    /// </summary>
    [XmlAttribute("ResultingDiplomaticRelationState")]
    public string ResultingDiplomaticRelationState { get; set; }

    /// <summary>
    /// With DefaultValue(false) the serializer leaves the attribute out when the value is false; a
    /// missing attribute leaves it false.
    /// </summary>
    [XmlAttribute("RefreshRelationPoint")]
    [DefaultValue(false)]
    public bool RefreshRelationPoint { get; set; }

    [XmlAttribute("HidePanelOnClick")]
    [DefaultValue(false)]
    public bool HidePanelOnClick { get; set; }

    /// <summary>
    /// Templates only: GetMinorLuxuryCosts works on clones initialized with the target minor
    /// faction rather than on these entries.
    /// </summary>
    [XmlElement(Type = typeof(CustomAnonymousCost), ElementName = "MinorLuxuryCost")]
    public CustomAnonymousCost[] MinorLuxuryCosts { get; protected set; }

    /// <summary>
    /// All three element names fill one array in document order; PostDeserialization turns a
    /// missing list into an empty array.
    /// </summary>
    [XmlElement(Type = typeof(EmpireDiplomaticRelationPointsPrerequisite), ElementName="PointsPrerequisite")]
    [XmlElement(Type = typeof(EmpireDiplomaticRelationStatePrerequisite), ElementName = "StatePrerequisite")]
    [XmlElement(Type = typeof(EmpireDiplomaticBestRelationPrerequisite), ElementName = "BestRelationPrerequisite")]
    public EmpireDiplomaticRelationPrerequisite[] DiplomacyPrerequisites { get; protected set; }

    /// <summary>
    /// Evaluated against the minor empire's relation simulation wrapper for the major empire; left
    /// null and skipped when absent from XML.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "RelationPathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "RelationInterpreterPrerequisite")]
    public Prerequisite[] RelationPrerequisites { get; protected set; }

    /// <summary>
    /// Evaluated against the minor empire's simulation object, with OwnershipType and IsOwner
    /// registered as extra numeric values; left null and skipped when absent.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "MinorEmpirePathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "MinorEmpireInterpreterPrerequisite")]
    public Prerequisite[] MinorEmpirePrerequisites { get; protected set; }

    [XmlElement("PopulationEventOnSelf")]
    public String[] PopulationEventsOnSelf { get; private set; }

    [XmlElement("ScoreProviderEventOnSelf")]
    public String ScoreProviderEventOnSelf { get; private set; }

    [XmlElement("PopulationEventOnTarget")]
    public String[] PopulationEventsOnTarget { get; private set; }

    [XmlElement("ScoreProviderEventOnTarget")]
    public String ScoreProviderEventOnTarget { get; private set; }

    [XmlElement("TemporaryEffect")]
    public String TemporaryEffect { get; set; }
    #endregion

    #region Overrides to EntityActionDefinition
    /// <summary>
    /// Replacing a null array with an empty one lets CheckDiplomacyPrerequisites loop over it; the
    /// two Prerequisite arrays are not normalized this way.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.DiplomacyPrerequisites == null)
        {
            this.DiplomacyPrerequisites = new EmpireDiplomaticRelationPrerequisite[] { };
        }
    }

    /// <summary>
    /// Default supplies no extra data; subclasses may override it per initiator and target.
    /// </summary>
    public virtual object[] GetAdditionalInfo(Empire initiator, Empire target)
    {
        return new object[] { };
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
		// parameters[0] is a MinorEmpire or its GUID boxed as a ulong. An unknown GUID or any
		// other type leaves no MinorEmpire, which the context's constructor refuses by throwing. A
		// non-major initiator gives a null MajorEmpire.
		if (parameters.Length > 0)
		{
			MinorEmpire minorEmpire = parameters[0] as MinorEmpire;
			// A MinorEmpire instance is used as is; only a boxed ulong goes through the repository
			// lookup.
			if (minorEmpire == null && parameters[0] is ulong)
			{
				GameEntityGUID minorEmpireGUID = (GameEntityGUID)(ulong)parameters[0];
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				gameEntityRepositoryService.TryGetValue(minorEmpireGUID, out minorEmpire);
			}

			return new EntityActionContext_EmpireWithRelation(initiator as MajorEmpire, minorEmpire);
		}

        // Reached only when no parameters were given.
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Builds an EntityAction from an id, initiator and a context.
    /// </summary>
    /// <param name="entityActionID">Id of the action.</param>
    /// <param name="initiator">Initiator of the action, should be an IGameEntity.</param>
    /// <param name="context">Context of the action.</param>
    /// <returns></returns>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Subclasses shown here repeat these two guards and differ only in the action type they
        // construct.
        if ((initiator is Empire) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        if ((context is EntityActionContext_EmpireWithRelation) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        EmpireDiplomaticAction entityAction = new EmpireDiplomaticAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return entityAction;
    }
    #endregion

    #region Check Prerequisites
    /// <summary>
    /// Returns true only when every configured check passes; a missing empire or prerequisite array
    /// counts as a pass.
    /// </summary>
    public virtual bool CheckDiplomacyPrerequisites(Empire empire, Empire otherEmpire, List<FailureInfo> failureInfos = null)
    {
        if (empire == null || otherEmpire == null || DiplomacyPrerequisites == null)
        {
            return true;
        }

        // A target that is not a MinorEmpire gives a null minorEmpire here.
        MinorEmpire minorEmpire = otherEmpire as MinorEmpire;
        MajorEmpire majorEmpire = empire as MajorEmpire;

        // Tracks whether any check failed; it is inverted at the end so the method returns true on
        // success.
        bool result = false;

        // Checked before everything else: without the IsKnown ability the method returns false and
        // adds no failure flag.
        bool metAtLeastOnce = DepartmentOfForeignAffairs.HasDiplomaticAbility(majorEmpire, minorEmpire, DiplomaticAbilityDefinition.Names.IsKnown);
        if(!metAtLeastOnce)
        {
            return false;
        }

        // Every prerequisite group runs even after an earlier one fails, so failureInfos collects
        // the flags of all failing groups.
        if (RelationPrerequisites != null)
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null)
            {
                SimulationObject simulationObject = (SimulationObject)departmentOfForeignAffairs.GetMinorRelationSimulationWrapper(majorEmpire);

                PrerequisiteContext context = new PrerequisiteContext(simulationObject);
                context.Register(InterpreterContext.ContextName, simulationObject);
                if (CheckPrerequisites(context, RelationPrerequisites, failureInfos) == false)
                {
                    result = true;
                }
            }
        }

        if (MinorEmpirePrerequisites != null)
        {
            SimulationObject simulationObject = minorEmpire.SimulationObject;
            PrerequisiteContext context = new PrerequisiteContext(simulationObject);
            context.Register(InterpreterContext.ContextName, simulationObject);
            // The enum is registered as its int value and ownership as 1 or 0, so interpreter
            // prerequisites can compare them numerically.
            context.Register("OwnershipType", (int)minorEmpire.OwnershipType);
            context.Register("IsOwner", minorEmpire.Owner == empire ? 1 : 0);
            if (CheckPrerequisites(context, MinorEmpirePrerequisites, failureInfos) == false)
            {
                result = true;
            }
        }

        for (int i = 0; i < DiplomacyPrerequisites.Length; i++)
        {
            EmpireDiplomaticRelationPrerequisite empireDiplomaticRelationPrerequisite = DiplomacyPrerequisites[i];
            if (empireDiplomaticRelationPrerequisite.Check(empire, otherEmpire) == false)
            {
                // A failing prerequisite without flags still fails the check but shows nothing to
                // the player.
                if (empireDiplomaticRelationPrerequisite.Flags != null)
                {
                    FailureInfo.AddFlags(empireDiplomaticRelationPrerequisite.Flags, failureInfos, empireDiplomaticRelationPrerequisite.StringValue);
                }
                result = true;
            }
        }

        // For example, if only one relation prerequisite fails, result is true and the method
        // returns false.
        return result == false;
    }

    /// <summary>
    /// Base Costs come first, then the minor luxury costs. For example, 2 base costs and 1 luxury
    /// cost give an array of 3 with the luxury cost at index 2. A null minorEmpire gives the base
    /// costs alone.
    /// </summary>
    public ICost[] GetAllCosts(MinorEmpire minorEmpire)
    {
        ICost[] minorLuxuryCosts = this.GetMinorLuxuryCosts(minorEmpire);

        int baseCostCount = this.Costs != null ? this.Costs.Length : 0;
        int minorLuxuryCostsCount = (minorLuxuryCosts != null) ? minorLuxuryCosts.Length : 0;

        ICost[] result = new ICost[baseCostCount + minorLuxuryCostsCount];
        if (baseCostCount > 0)
        {
            Array.ConstrainedCopy(this.Costs, 0, result, 0, baseCostCount);
        }
        if (minorLuxuryCostsCount > 0)
        {
            Array.ConstrainedCopy(minorLuxuryCosts, 0, result, baseCostCount, minorLuxuryCostsCount);
        }

        return result;
    }

    /// <summary>
    /// Order matters: the early Discard check, then the clear, then the base checks, then the
    /// luxury cost check.
    /// </summary>
    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (context != null)
        {
            EntityActionContext_EmpireWithRelation entityActionContext = context as EntityActionContext_EmpireWithRelation;
            Game.AssertNotNull(entityActionContext);

            // A context with no minor empire is refused. Relies on enum order: Integration and every
            // ownership type declared after it are refused.
            if (entityActionContext.MinorEmpire == null || entityActionContext.MinorEmpire.OwnershipType >= MinorEmpireOwnershipType.Integration)
            {
                return false;
            }

            // A prerequisite failure refuses here only when one of its flags is Discard; any other
            // failure falls through to the clear below.
            if (this.CheckDiplomacyPrerequisites(initiator as Empire, entityActionContext.MinorEmpire, failureInfos) == false)
            {
                if (FailureInfo.ContainsFlag("Discard", failureInfos))
                {
                    return false;
                }
            }
        }

        // Drops the flags gathered so far, so non-Discard prerequisite failures do not reach the
        // player from this step.
        FailureInfo.Clear(failureInfos);

        if (base.CanBeExecuted(initiator, context, failureInfos, flag) == false)
        {
            return false;
        }

        if (context != null)
        {
            EntityActionContext_EmpireWithRelation entityActionContext = context as EntityActionContext_EmpireWithRelation;
            Game.AssertNotNull(entityActionContext);
            Game.AssertNotNull(entityActionContext.MinorEmpire);

            // Checked last, after the base checks, and only when the definition lists luxury
            // costs.
            if (MinorLuxuryCosts != null)
            {
                ICost[] costs = GetMinorLuxuryCosts(entityActionContext.MinorEmpire);
                ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
                // The costs are checked with no failure list; on failure only the single
                // CannotAfford entry, carrying the costs, is reported.
                if (CheckCosts(costs, costResolutionContext, entityActionContext, null) == false)
                {
                    FailureInfo.Add(FailureFlags.CannotAfford, costs, costResolutionContext, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Default allows repeats; subclasses may narrow this per context.
    /// </summary>
    public virtual bool CanBeExecutedMultipleTimes(EntityActionContext context)
    {
        return true;
    }

    /// <summary>
    /// Runs the invasion check, then all diplomacy prerequisites, then the base checks; any other
    /// context type fails at once with no flag.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context = null, List<FailureInfo> failureInfos = null)
    {
        EntityActionContext_EmpireWithRelation entityActionContext = context as EntityActionContext_EmpireWithRelation;
        if (entityActionContext == null)
        {
            return false;
        }

		DepartmentOfTheInterior doti = entityActionContext.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        // A minor empire without an interior agency or a home system skips the invasion check.
        if (doti != null && doti.HomeSystem != null)
        {
            if (doti.HomeSystem.IsBeingInvaded || doti.HomeSystem.IsWaitingForGroundBattleOutcome)
            {
                FailureInfo.Add(FailureFlags.SystemIsBeingInvaded, failureInfos);
                return false;
            }
        }

        // Unlike CanBeExecuted, any prerequisite failure refuses here, Discard flag or not.
        if (this.CheckDiplomacyPrerequisites(initiator as Empire, entityActionContext.MinorEmpire, failureInfos) == false)
        {
            return false;
        }

        if (base.CheckContext(initiator, context, failureInfos) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Always returns an array, empty when there is no minor empire or no luxury cost template;
    /// otherwise it holds one initialized clone per template.
    /// </summary>
    private ICost[] GetMinorLuxuryCosts(MinorEmpire minorEmpire)
    {
        CustomAnonymousCost[] result;

        if (minorEmpire != null && MinorLuxuryCosts != null)
        {
            result = new CustomAnonymousCost[MinorLuxuryCosts.Length];
            for (int i = 0; i < MinorLuxuryCosts.Length; i++)
            {
                result[i] = MinorLuxuryCosts[i].Clone() as CustomAnonymousCost;

                // Initializing with the target's minor faction makes the same template resolve
                // differently for each minor empire.
                result[i].Initialize(minorEmpire.MinorFaction);
            }
        }
        else
        {
            result = new CustomAnonymousCost[] { };
        }

        return result;
    }
    #endregion
}
