/*
 * One section of a marketplace category. It holds the section's GUI element, its category and a
 * list of buyable entries. RefreshGuiTradables rebuilds that list from the category by tradable
 * type. IsValid gates the section on the academy for heroes and on the category's prerequisites
 * for the given empire. The full title shows the symbol, title and current entry count.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiBuyableSection : GuiWrapper, IGuiTradableSection
{
    #region Constructor
    public GuiBuyableSection(TradableCategory tradableCategory, StaticString sectionName)
        : base(sectionName)
    {
        this.TradableCategory = tradableCategory;
        Gui.AssertNotNull(this.TradableCategory);

        // guiElement is inherited from GuiWrapper, and the section requires it to be a
        // TradableSectionGuiElement.
        this.TradableSectionGuiElement = guiElement as TradableSectionGuiElement;
        Gui.AssertNotNull(this.TradableSectionGuiElement);

        // Stays empty until RefreshGuiTradables runs, so the count in GetFullTitle is 0 before
        // that.
        this.GuiTradables = new List<IGuiTradable>();
    }   
    #endregion


    #region IGuiTradableSection
    public TradableSectionGuiElement TradableSectionGuiElement { get; set; }

    public TradableCategory TradableCategory { get; set; }

    public List<IGuiTradable> GuiTradables { get; set; }
    #endregion

    #region IGuiWrapper
    public override string Category
    {
        get
        {
            return "CategoryTradableCategory";
        }
    }

    public bool IsValid(Empire empire, List<FailureInfo> failureInfos)
    {
        // The hero section fails with AcademyNotDiscovered until the empire has discovered its
        // academy.
        if (this.Name == MarketplacePanel.TradableCategoryNames.TradableCategoryHero)
        {
            DepartmentOfEducation doe = empire.GetAgency<DepartmentOfEducation>();
            Gui.AssertNotNull(doe);
            Gui.AssertNotNull(doe.Academy);
            if (!doe.Academy.HasBeenDiscovered)
            {
                FailureInfo.Add(FailureFlags.AcademyNotDiscovered, failureInfos);
                return false;
            }
        }

        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(empire.SimulationObject);
        // Registers the empire's simulation object under the interpreter's context name before the
        // prerequisites are evaluated.
        prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, empire.SimulationObject);
        // Category definition prerequisites can add their own failures to failureInfos.
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(
                prerequisiteContext,
                this.TradableCategory.Definition, this.TradableCategory.Definition, failureInfos, new string[0]))
        {
            return false;
        }

        return true;
    }

    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        // With a symbol, the title "Ships" and 4 entries, the result is the symbol followed by
        // "Ships (4)".
        return string.Format("{0} {1} ({2})", Gui.GetSymbolString(this.TradableSectionGuiElement, false), this.Title, this.GuiTradables.Count);
    }

    #endregion

    public void RefreshGuiTradables()
    {
        // Clearing first keeps repeated refreshes from duplicating entries.
        this.GuiTradables.Clear();
        foreach (Tradable tradable in this.TradableCategory.GetTradablesBySection(this.Name))
        {
            // Picks the wrapper by tradable type. Any other type is skipped with a warning.
            if (tradable is TradableResource)
            {
                this.GuiTradables.Add(new GuiBuyableResource(tradable));
            }
            else if (tradable is TradableShip)
            {
                this.GuiTradables.Add(new GuiBuyableShip(tradable));
            }
            else if (tradable is TradableHero)
            {
                this.GuiTradables.Add(new GuiBuyableHero(tradable));
            }
            else
            {
                Gui.LogWarning("Trying to register a tradable that isn't a resource, ship or hero.");
            }
        }        
    }
}
