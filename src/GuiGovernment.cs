/*
 * Wraps a government definition for the GUI. Cost formatting and simulation descriptors are
 * forwarded to the definition, and the leader format is read from a government GUI element.
 * CanRedirectVotes checks whether an empire's senate allows votes to be redirected.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Simulation;
using Cyrotor;

public class GuiGovernment : GuiWrapper, IDescriptorEffectProvider, IFinalCostsProvider
{
    public GuiGovernment(GovernmentDefinition definition) : base(definition.Name)
    {
        this.Definition = definition;
    }

    public GovernmentDefinition Definition { get; private set; }
    public StaticString DefaultClass { get { return this.Definition.DefaultClass; } }
    public override string TooltipClass { get { return "Government"; } }
    public override string Category { get { return "CategoryGovernment"; } }

    public GovernmentGuiElement GovernmentGuiElement
    {
        get
        {
            // Null when the wrapper's GUI element is not a GovernmentGuiElement.
            return this.guiElement as GovernmentGuiElement;
        }
    }

    public string LeaderFormat(ActiveGovernment activeGovernment)
    {
        // Looks up the element of the given active government, not this wrapper's own definition.
        GovernmentGuiElement guiElement = Gui.GetGuiElement(activeGovernment.Definition.Name) as GovernmentGuiElement;
        return guiElement.LeaderFormat;
    }

    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return Gui.FormatCosts(Definition, costResolutionContext);
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return Definition.GetDescriptors();
    }

    public bool CanRedirectVotes(Empire empire)
    {
        // No senate gives false, and a senate tagged as common dictatorship gives false; any other
        // senate gives true.
        Senate senate = empire.GetSenat();
        if (senate != null)
        {
            if (senate.GetTags().Contains((StaticString)Senate.ReadOnlyGovernmentDictatorshipCommon))
            {
                return false;
            }
            return true;
        }
        return false;
    }
}
