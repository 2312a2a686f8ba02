/*
 * For targets in the festival subcategory, finds the first festival constructible whose
 * prerequisites pass for the player's empire under the preview flag, and embeds a
 * technology-unlock sub-panel for it. Festival elements are read from the industry constructible
 * database and cached in a list. Initialize empties that cache, so the next Bind rebuilds it. Any
 * other target, or a target with no passing element, hides the panel.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureHisshosFestival : GuiPanelFeatureContainer
{
    public static readonly StaticString HisshosFestivalSubCategory = new StaticString("SubCategoryHisshosFestival");

    public static readonly StaticString FestivalPreviewFlag = new StaticString("FestivalPreview");

    private List<GuiConstructibleElement> festivalGuiConstructibleElements = new List<GuiConstructibleElement>();

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // Sub-panel parameters are cleared on every bind, so entries from an earlier bind do not
        // carry over, including into the hidden cases.
        this.subPanelFeaturesParams.Clear();
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            IGuiCategoryProvider guiCategoryProvider = this.target as IGuiCategoryProvider;
            // The subcategory string is compared as a StaticString against the festival
            // subcategory. A target without a category provider is hidden, not failed.
            if (guiCategoryProvider == null || (StaticString)guiCategoryProvider.SubCategory != PanelFeatureHisshosFestival.HisshosFestivalSubCategory)
            {
                base.AgeTransform.Visible = false;
            }
            else
            {
                // The cache is filled only when it is empty. If the database holds no festival
                // elements, the list stays empty and the database is scanned again on each bind.
                if (this.festivalGuiConstructibleElements.Count == 0)
                {
                    IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
                    foreach (IndustryConstructibleElement industryConstructibleElement in database)
                    {
                        if (industryConstructibleElement.SubCategory == PanelFeatureHisshosFestival.HisshosFestivalSubCategory)
                        {
                            this.festivalGuiConstructibleElements.Add(new GuiConstructibleElement(industryConstructibleElement));
                        }
                    }
                }
                GuiConstructibleElement previewElement = null;
                // Prerequisites are evaluated against the player empire's simulation object, which
                // is also registered in the interpreter context under ContextName.
                PrerequisiteContext prerequisiteContext = new PrerequisiteContext(Gui.PlayerEmpire.SimulationObject);
                prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, Gui.PlayerEmpire.SimulationObject);
                for (int i = 0; i < this.festivalGuiConstructibleElements.Count; i++)
                {
                    GuiConstructibleElement candidate = this.festivalGuiConstructibleElements[i];
                    // Elements are tried in the order they were cached, and the first one that
                    // passes is the one shown.
                    if (PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, candidate.Constructible, PanelFeatureHisshosFestival.FestivalPreviewFlag))
                    {
                        previewElement = candidate;
                        break;
                    }
                }
                if (previewElement == null)
                {
                    base.AgeTransform.Visible = false;
                }
                else
                {
                    // The sub-panel uses the "TechnologyUnlockEmbedded" tooltip description. Its
                    // content is the element name, its target is the element, and it shares this
                    // panel's context. The panel then arranges its children and fits its height to
                    // the last visible one.
                    this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("TechnologyUnlockEmbedded"), previewElement.Name, previewElement, this.context));
                    base.AgeTransform.ArrangeChildren(false);
                    base.AgeTransform.FitToLastVisibleChildVertically();
                }
            }
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Emptying the cache forces the next Bind to rescan the database.
        this.festivalGuiConstructibleElements.Clear();
    }
}
