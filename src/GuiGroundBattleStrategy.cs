/*
 * Describes a ground-battle strategy for the GUI. It is built from a strategy name and optional
 * failure flags, which become failure infos. Its single descriptor is looked up by the strategy
 * name, and its effects are shown in the context of the colonized star system class.
 */
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiGroundBattleStrategy : GuiWrapper, IDescriptorEffectProviderExtended, IFailureInfosProvider, IAccordionSliderCardData, IDescriptorEffectProvider
{
    public GuiGroundBattleStrategy(string strategyName, StaticString[] failureFlags = null) : base(strategyName)
    {
        this.StrategyName = strategyName;
        this.FailureInfos = new List<FailureInfo>();
        if (failureFlags != null)
        {
            // With no flags the failure list stays empty.
            FailureInfo.AddFlags(failureFlags, this.FailureInfos);
        }
    }

    public string StrategyName { get; private set; }
    public StaticString DefaultClass { get { return "ClassColonizedStarSystem"; } }
    public override string TooltipClass { get { return "GroundBattleStrategy"; } }
    public Tags IgnoreContextTags { get { return new Tags("ClassColonizedStarSystem"); } }
    public List<FailureInfo> FailureInfos { get; private set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        // Yields exactly one item: whatever the database returns for the strategy name.
        yield return descriptorDatabase.GetValue(this.StrategyName);
    }
}
