/*
 * Base class for hacking operation outcomes read from XML data. Prerequisites, priority, level and
 * the hidden flag come from XML, and subclasses override the target-type, parameter and effect
 * hooks. IsValid runs a fixed chain of checks and stops at the first failure: target type,
 * prerequisites, level, parameter, operation hook, then empire and target hook. Prerequisite
 * checks and parameter enumeration reuse static objects shared by every definition; each is held
 * under a lock and emptied after use. PostDeserialization must run before validation so that
 * Prerequisites is non-null and IsValidForPVE is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class HackingOperationOutcomeDefinition : DatatableElement, IPrerequisiteProvider, IGalaxyEntityMappingOverride
{
    /// <summary>
    /// Prerequisite text that marks an outcome as usable by non-major empires; PostDeserialization
    /// compares against it.
    /// </summary>
    private static readonly StaticString NonMajorPrerequisite = "!EmpireTypeMajor";

    protected static readonly SimulationEffectParser SimulationEffectParser = new SimulationEffectParser();

    /// <summary>
    /// Shared by all definitions. CheckPrerequisites holds its lock while registering values and
    /// clears it before releasing.
    /// </summary>
    protected static readonly PrerequisiteContext PrerequisiteContext = new PrerequisiteContext();
    /// <summary>
    /// Scratch list for HasAnyValidParameters. It is locked during use and left empty afterwards.
    /// </summary>
    protected static readonly List<StaticString> parametersCache = new List<StaticString>();

    public HackingOperationOutcomeDefinition()
    {
    }

    /// <summary>
    /// Any of the listed prerequisite kinds may appear as child elements. PostDeserialization
    /// replaces a missing list with an empty array.
    /// </summary>
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    public Prerequisite[] Prerequisites { get; private set; }

    [XmlAttribute]
    [System.ComponentModel.DefaultValue(0)]
    public int Priority { get; private set; }

    /// <summary>
    /// CheckLevel compares this against the target system's defense level, and TryResolve exposes
    /// it to interpreters as Level.
    /// </summary>
    [XmlAttribute]
    [System.ComponentModel.DefaultValue(0)]
    public int Level { get; private set; }

    [XmlAttribute]
    [System.ComponentModel.DefaultValue(false)]
    public bool Hidden { get; private set; }

    /// <summary>
    /// Not read from XML; PostDeserialization sets it when a non-major prerequisite is present.
    /// </summary>
    [XmlIgnore]
    public bool IsValidForPVE { get; private set; }
    /// <summary>
    /// Each CanTarget property returns true only when the instance is exactly this base type. A
    /// subclass can therefore target nothing until it overrides the kinds it accepts.
    /// </summary>
    public virtual bool CanTargetColonizedStarSystems
    {
        get
        {
            return this.GetType() == typeof(HackingOperationOutcomeDefinition);
        }
    }
    public virtual bool CanTargetSpecialNodes
    {
        get
        {
            return this.GetType() == typeof(HackingOperationOutcomeDefinition);
        }
    }

    public virtual bool CanTargetStarSystemNodes
    {
        get
        {
            return this.GetType() == typeof(HackingOperationOutcomeDefinition);
        }
    }

    public virtual bool CanTargetBackdoors
    {
        get
        {
            return this.GetType() == typeof(HackingOperationOutcomeDefinition);
        }
    }

    /// <summary>
    /// This method indicates if this outcome requires a parameter.
    /// </summary>
    public virtual bool RequiresParameter
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Defaults to RequiresParameter. A subclass can return true here alone to accept an optional
    /// parameter, which is then checked only when supplied.
    /// </summary>
    public virtual bool MayUseParameter
    {
        get
        {
            return RequiresParameter;
        }
    }

    /// <summary>
    /// Failure reported when candidate parameters exist but none is valid. IsValid asserts it is
    /// non-null in that case, so a subclass that requires a parameter must supply one.
    /// </summary>
    public virtual StaticString NoParameterFailureFlag
    {
        get
        {
            return null;
        }
    }

    public virtual StaticString ParameterTooltipClass
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Full check for a concrete operation, using the target returned by GetColonyOrTarget. An
    /// unacceptable target type adds Discard rather than a specific reason.
    /// </summary>
    public bool IsValid(HackingOperation hackingOperation, StaticString parameter = null, List<FailureInfo> failureInfos = null)
    {
        Empire hackingEmpire = hackingOperation.Start.Empire;
        IHackingOperationTarget hackingOperationTarget = hackingOperation.GetColonyOrTarget();
        ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(hackingOperationTarget);

        if (this.CheckTargetType(hackingOperationTarget, targetSystem, hackingEmpire) == false)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }

        if (!this.CheckPrerequisites(hackingEmpire, hackingOperationTarget, targetSystem, hackingOperation.IsTraceOperation, failureInfos))
        {
            return false;
        }

        if (!this.CheckLevel(targetSystem))
        {
            FailureInfo.Add(FailureFlags.HackingOutcomeLevelTooLow, failureInfos);
            return false;
        }

        // Required parameter: an empty one passes if any candidate is valid, and a given one must
        // pass CheckParameter. When no parameter is given, candidates that all fail give
        // NoParameterFailureFlag, and no candidates at all give Discard. Not required: a parameter
        // is checked only when MayUseParameter is true and one was supplied.
        if (this.RequiresParameter)
        {
            // If operation doesn't provide a parameter, then check for any valid parameter
            if (StaticString.IsNullOrEmpty(parameter))
            {
                bool hasAnyParameterAtAll;
                if (this.HasAnyValidParameters(hackingOperation, out hasAnyParameterAtAll) == false)
                {
                    if (hasAnyParameterAtAll == true)
                    {
                        Diagnostics.Assert(this.NoParameterFailureFlag != null);
                        FailureInfo.Add(this.NoParameterFailureFlag, failureInfos);
                    }
                    else
                    {
                        FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
                    }

                    return false;
                }
            }
            // Otherwise just check the supplied parameter
            else if (!CheckParameter(hackingOperation, parameter, failureInfos))
            {
                return false;
            }
        }
        else if (this.MayUseParameter
            && !StaticString.IsNullOrEmpty(parameter)
            && !CheckParameter(hackingOperation, parameter, failureInfos))
        {
            return false;
        }

        // The subclass hooks run last, after the generic checks have passed. Both return true by
        // default.
        if (!this.CheckHackingOperation(hackingOperation, failureInfos))
        {
            return false;
        }

        if (!this.CheckHackingEmpireAndTarget(hackingEmpire, hackingOperationTarget, failureInfos))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lighter check for an empire and a target without an operation. It records no failure
    /// details, fixes isTrace to false, and skips the level check and CheckHackingOperation. For
    /// required parameters it only asks whether some valid candidate exists.
    /// </summary>
    public bool IsValid(Empire hackingEmpire, IHackingOperationTarget target)
    {
        ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);

        if (this.CheckTargetType(target, targetSystem, hackingEmpire) == false)
        {
            return false;
        }

        if (this.CheckPrerequisites(hackingEmpire, target, targetSystem, false, null) == false)
        {
            return false;
        }

        bool hasAnyParameterAtAll;
        if (this.RequiresParameter && this.HasAnyValidParameters(hackingEmpire, target, out hasAnyParameterAtAll) == false)
        {
            return false;
        }

        if (this.CheckHackingEmpireAndTarget(hackingEmpire, target, null) == false)
        {
            return false;
        }

        return true;
    }

    public virtual bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
    {
        return true;
    }

    public virtual bool CheckHackingOperation(HackingOperation operation, List<FailureInfo> failureInfos = null)
    {
        return true;
    }

    /// <summary>
    /// The out flag reports whether FillAvailableParameters produced any candidate at all, so
    /// callers can tell an empty set from a set of only invalid entries. The loop stops at the
    /// first candidate that passes CheckParameter. With the base FillAvailableParameters, which
    /// adds nothing, the result is false and the flag is false.
    /// </summary>
    public bool HasAnyValidParameters(HackingOperation operation, out bool hasAnyParameterAtAll)
    {
        List<StaticString> availableParameters = parametersCache;
        hasAnyParameterAtAll = false;
        lock (availableParameters)
        {
            this.FillAvailableParameters(operation.Start.Empire, operation.GetColonyOrTarget(), availableParameters);
            bool found = false;
            for (int index = 0; index < availableParameters.Count; ++index)
            {
                hasAnyParameterAtAll = true;
                if (this.CheckParameter(operation, availableParameters[index], null))
                {
                    found = true;
                    break;
                }
            }
            // Cleared before leaving the lock so the next caller starts from an empty shared list.
            availableParameters.Clear();
            if (!found)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same as the operation overload, but checks each candidate with the empire-and-target
    /// CheckParameter.
    /// </summary>
    public bool HasAnyValidParameters(Empire hackingEmpire, IHackingOperationTarget target, out bool hasAnyParameterAtAll)
    {
        List<StaticString> availableParameters = parametersCache;
        hasAnyParameterAtAll = false;
        lock (availableParameters)
        {
            this.FillAvailableParameters(hackingEmpire, target, availableParameters);
            bool found = false;
            for (int index = 0; index < availableParameters.Count; ++index)
            {
                hasAnyParameterAtAll = true;
                if (this.CheckParameter(hackingEmpire, target, availableParameters[index], null))
                {
                    found = true;
                    break;
                }
            }
            availableParameters.Clear();
            if (!found)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Evaluates prerequisites against the hacking empire's simulation object, along with the trace
    /// flag. When available, a Target is also registered: the colonized system if there is one,
    /// otherwise the target itself when it is a SimulationObjectWrapper. Only the first failing
    /// prerequisite is recorded. Prerequisites must be non-null, which PostDeserialization ensures.
    /// </summary>
    public bool CheckPrerequisites(Empire hackingEmpire, IHackingOperationTarget target, ColonizedStarSystem targetSystem, bool isTrace, List<FailureInfo> failureInfos = null)
    {
        lock (HackingOperationOutcomeDefinition.PrerequisiteContext)
        {
            HackingOperationOutcomeDefinition.PrerequisiteContext.SimulationObject = hackingEmpire.SimulationObject;
            HackingOperationOutcomeDefinition.PrerequisiteContext.Register(InterpreterContext.ContextName, hackingEmpire.SimulationObject);
            HackingOperationOutcomeDefinition.PrerequisiteContext.Register("IsTraceOperation", isTrace);
            SimulationObjectWrapper simulationObjectWrapper = null;
            if (targetSystem != null)
            {
                simulationObjectWrapper = targetSystem;
            }
            else
            {
                simulationObjectWrapper = (target as SimulationObjectWrapper);
            }
            if (simulationObjectWrapper != null)
            {
                HackingOperationOutcomeDefinition.PrerequisiteContext.Register("Target", simulationObjectWrapper.SimulationObject);
            }
            for (int index = 0; index < this.Prerequisites.Length; ++index)
            {
                if (!PrerequisiteHelper.CheckPrerequisite(HackingOperationOutcomeDefinition.PrerequisiteContext, this.Prerequisites[index]))
                {
                    FailureInfo.Add(this.Prerequisites[index], failureInfos);
                    // The context is cleared on both exits so that registrations from this call
                    // never reach the next caller.
                    HackingOperationOutcomeDefinition.PrerequisiteContext.Clear();
                    return false;
                }
            }
            HackingOperationOutcomeDefinition.PrerequisiteContext.Clear();
        }
        return true;
    }
    /// <summary>
    /// Compares the integer Level with a float defense level: Level 2 fails against 2.5 and passes
    /// against 2.0.
    /// </summary>
    public bool CheckLevel(ColonizedStarSystem targetSystem)
    {
        // Targeting HOs on a node are always fine !
        if (targetSystem == null)
        {
            return true;
        }

        float defenseLevel = targetSystem.GetPropertyValue(SimulationProperties.StarSystem.HackingOperationOutcomeDefenseLevel);
        if (this.Level < defenseLevel)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the first PathPrerequisite equal to the non-major marker matters, and finding it sets
    /// IsValidForPVE. An error is logged if such an outcome requires a parameter, unless it is a
    /// HackingOperationOutcomeSetDefinition.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.Prerequisites == null)
        {
            this.Prerequisites = new Prerequisite[0];
        }

        for (int i = 0; i < this.Prerequisites.Length; i++)
        {
            PathPrerequisite requirement = this.Prerequisites[i] as PathPrerequisite;

            if (requirement == null)
            {
                continue;
            }

            if (requirement.PrerequisiteContent == HackingOperationOutcomeDefinition.NonMajorPrerequisite)
            {
                this.IsValidForPVE = true;

                if (this.GetType() != typeof(HackingOperationOutcomeSetDefinition) && this.RequiresParameter)
                {
                    Diagnostics.LogError("Minor/Pirate {0} {1} requires a parameter but it shouldn't. Change the type of the element or make it for major empires.", this.GetType(), this.Name);
                }

                break;
            }
        }
    }

    public virtual void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
    {
    }

    public virtual void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
    }

    public virtual string GetDescription(HackingOperation hackingOperation)
    {
        return string.Empty;
    }

    public virtual void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
    {
    }

    /// <summary>
    /// Runs the full IsValid on each candidate in order without collecting failures. Returns the
    /// first candidate that passes, or StaticString.Empty if none does.
    /// </summary>
    public StaticString GetFirstValidParameter(HackingOperation hackingOperation, List<StaticString> parameters)
    {
        for (int i = 0; i < parameters.Count; i++)
        {
            // We don't want to display failures stating that the target is invalid for constructing this operation
            if (this.IsValid(hackingOperation, parameters[i]))
            {
                return parameters[i];
            }
        }

        return StaticString.Empty;
    }

    /// <summary>
    /// Resolves the operation's starting empire and its GetColonyOrTarget target, then defers to
    /// the overload below.
    /// </summary>
    public virtual bool CheckParameter(HackingOperation hackingOperation, StaticString parameter, List<FailureInfo> failureInfos = null)
    {
        return this.CheckParameter(hackingOperation.Start.Empire, hackingOperation.GetColonyOrTarget(), parameter, failureInfos);
    }

    /// <summary>
    /// Throws for any type that does not override it. An outcome whose RequiresParameter or
    /// MayUseParameter can be true must therefore override this.
    /// </summary>
    public virtual bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
    {
        throw new NotImplementedException(string.Format("{0} shouldn't check for parameters", this.GetType()));
    }

    /// <summary>
    /// Every outcome maps to the same class name.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = "ClassHackingOperationOutcome";
        return true;
    }

    /// <summary>
    /// Builds a fresh context on each call. It exposes Level, the type name, and a short type with
    /// the prefix and suffix stripped: HackingOperationOutcomeCreateBeaconDefinition gives
    /// CreateBeacon.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register("Level", this.Level);
        string type = this.GetType().ToString();
        string shortType = type.Replace("HackingOperationOutcome", string.Empty).Replace("Definition", string.Empty);
        context.Register("Type", type);
        context.Register("ShortType", shortType);

        return true;
    }

    /// <summary>
    /// A colonized system blocks an outcome only when the hacking empire sees it at Visible or
    /// above. A node that is both a StarSystemNode and a SpecialNode is governed by
    /// CanTargetSpecialNodes alone. Backdoors are recognised by their concrete type.
    /// </summary>
    protected virtual bool CheckTargetType(IHackingOperationTarget target, ColonizedStarSystem targetSystem, Empire hackingEmpire)
    {
        // We need to make sure that the target in a star system can be targetted by this outcome definition
        if (this.CanTargetColonizedStarSystems == false && targetSystem != null && targetSystem.Visibility[hackingEmpire] >= EntityVisibility.Layer.Visible)
        {
            return false;
        }

        if (this.CanTargetSpecialNodes == false && target is SpecialNode)
        {
            return false;
        }

        if (this.CanTargetStarSystemNodes == false && target is StarSystemNode && target is SpecialNode == false)
        {
            return false;
        }

        if (this.CanTargetBackdoors == false && target is HackingOperationBackdoor)
        {
            return false;
        }

        return true;
    }
}
