/*
 * Moves resources when a hacking operation lands on a colonized system, and describes those
 * transfers. ClientApplyEffects evaluates each configured ResourceTransfer amount against an
 * interpreter context. That context registers the transfer target, the target system's empire and
 * the hacker empire. The target empire's treasury then moves each amount to the simulation object
 * chosen by Target. GetDescription evaluates the same amounts in the same context to build one
 * highlighted line per transfer. Both paths share one static interpreter context, which
 * GetInterpreterContext clears and refills on every call.
 */
#region Using Directives

using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class HackingOperationOutcomeTransferResourcesDefinition : HackingOperationOutcomeSystemDefinition
{
    #region Constants

    /// <summary>
    /// Shared by every instance of this definition. GetInterpreterContext clears and refills it, so
    /// a returned context holds only the registrations from the most recent call.
    /// </summary>
    private static readonly InterpreterContext InterpreterContext = new InterpreterContext();

    #endregion

    #region Properties


    [XmlAttribute(AttributeName = "Target", Type = typeof(TransferTarget))]
    [System.ComponentModel.DefaultValue(TransferTarget.ColonizedStarSystem)]
    public TransferTarget Target { get; set; }


    [XmlAttribute(AttributeName = "DescriptionHidden", Type = typeof(bool))]
    [System.ComponentModel.DefaultValue(false)]
    public bool DescriptionHidden { get; set; }

    /// <summary>
    /// Filled from repeated ResourceTransfer XML elements. PostDeserialization only logs when none
    /// were read, and both loops below index this array directly.
    /// </summary>
    [XmlElement("ResourceTransfer")]
    public CustomConstructionCost[] ResourceTransfers { get; private set; }

    #endregion

    #region Methods

    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        base.ClientApplyEffects(hackingOperation, parameter);

        ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
        Game.AssertNotNull(colonyOnTargetNode);

        DepartmentOfTheTreasury agency = colonyOnTargetNode.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);

        // Built once before the loop, so every transfer's amount is evaluated against the same
        // registrations.
        InterpreterContext context = GetInterpreterContext(hackingOperation);

        for (int i = 0; i < ResourceTransfers.Length; i++)
        {
            CustomConstructionCost customConstructionCost = ResourceTransfers[i];
            float amount = customConstructionCost.GetValue(context);

            // The destination is resolved again on each iteration through GetTarget, using the
            // same Target setting as the context.
            agency.TryTransferResources(GetTarget(hackingOperation, colonyOnTargetNode), customConstructionCost.ResourceName, amount);
        }
    }

    public override string GetDescription(HackingOperation hackingOperation)
    {
        // A hidden description yields an empty string even when transfers are configured.
        if (DescriptionHidden)
        {
            return string.Empty;
        }

        var description = string.Empty;

        InterpreterContext context = GetInterpreterContext(hackingOperation);

        for (int i = 0; i < ResourceTransfers.Length; i++)
        {
            CustomConstructionCost customConstructionCost = ResourceTransfers[i];
            float amount = customConstructionCost.GetValue(context);
            // Amounts of 10 or more are shown with no decimals and smaller ones with one decimal.
            // For example, 12.4 takes the zero-decimal form and 3.25 the one-decimal form. Any
            // negative amount is below 10, so it gets one decimal.
            string stockAmount = amount >= 10 ? amount.ToString(0) : amount.ToString(1);
            string icon = Gui.GetSymbolString(customConstructionCost.ResourceName, true, true);
            // A resource with no symbol falls back to its localized title, so every entry still
            // names its resource.
            if (string.IsNullOrEmpty(icon))
            {
                icon = Gui.GetLocalizedTitle(customConstructionCost.ResourceName);
            }

            // A newline goes only between entries, so the result has no leading or trailing break.
            // An empty array returns an empty string.
            if (!string.IsNullOrEmpty(description))
            {
                description += "\n";
            }

            description += Gui.HighlightText($"{stockAmount} {icon}");
        }

        return description;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.ResourceTransfers == null)
        {
            Data.LogError("{0} {1} has no ResourceTransfer", GetType(), Name);
        }
    }

    /// <summary>
    /// Maps the Target setting to the simulation object that receives resources and that the
    /// interpreter context registers.
    /// </summary>
    protected SimulationObject GetTarget(HackingOperation hackingOperation, ColonizedStarSystem targetSystem)
    {
        switch (Target)
        {
            case TransferTarget.ColonizedStarSystem:
                return targetSystem.SimulationObject;

            case TransferTarget.Empire:
                return targetSystem.Empire.SimulationObject;

            // For Relation, the target empire's foreign affairs agency supplies the diplomatic
            // simulation object it keeps for the hacker's empire index.
            case TransferTarget.Relation:

                Empire owner = targetSystem.Empire;
                DepartmentOfForeignAffairs agency = owner.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(agency);

                SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(hackingOperation.EmpireIndex);
                Game.AssertNotNull(diplomaticEmpireSimulationObject);

                return diplomaticEmpireSimulationObject.SimulationObject;

            default:
                // Any value outside the three enum members throws instead of returning null.
                throw new System.ArgumentOutOfRangeException();

        }
    }

    private InterpreterContext GetInterpreterContext(HackingOperation hackingOperation)
    {
        ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
        Game.AssertNotNull(colonyOnTargetNode);

        InterpreterContext.Clear();
        // The same target object is registered under the context's own name and under
        // StockLocation, so cost formulas can refer to it either way.
        InterpreterContext.Register(InterpreterContext.ContextName, GetTarget(hackingOperation, colonyOnTargetNode));
        InterpreterContext.Register("StockLocation", GetTarget(hackingOperation, colonyOnTargetNode));
        InterpreterContext.Register("Empire", colonyOnTargetNode.Empire.SimulationObject);
        // The hacker is taken from the operation's start node empire, not from the target system.
        InterpreterContext.Register("HackerEmpire", hackingOperation.Start.Empire.SimulationObject);
        return InterpreterContext;
    }

    #endregion
    /// <summary>
    /// Selects the destination in GetTarget. Its first member, ColonizedStarSystem, matches the
    /// declared XML default.
    /// </summary>
    public enum TransferTarget
    {
        ColonizedStarSystem,
        Empire,
        Relation
    }
}
