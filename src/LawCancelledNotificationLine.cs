/*
 * Fills a notification line for a cancelled law with its icon, its title and its politics title.
 * It also sets a read-only Law tooltip that targets the law's GUI wrapper, with the player's
 * senate as context. Bind asserts that the senate exists before using it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class LawCancelledNotificationLine : GuiBehaviour
{
        public AgePrimitiveImage LawIcon;
        public AgePrimitiveLabel LawName;
        public AgePrimitiveLabel PoliticsName;
        public AgeTooltip Tooltip;

        private static readonly StaticString ReadOnlyLawTooltipClass = new StaticString("Law");

        public LawDefinition LawDefinition { get; private set; }

        public void Bind(LawDefinition lawDefinition)
        {
                this.LawDefinition = lawDefinition;

                Senate senate = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
                Gui.AssertNotNull(senate);

                this.LawIcon.Image = Gui.GetTexture(lawDefinition.Name, "Small");
                this.LawName.Text = Gui.GetTitle(lawDefinition.Name);
                this.PoliticsName.Text = Gui.GetTitle(lawDefinition.Politics.Name);

                // Every line uses the fixed Law class, whatever the law's state.
                this.Tooltip.Class = ReadOnlyLawTooltipClass;
                this.Tooltip.Content = lawDefinition.Name;
                this.Tooltip.Target = Gui.GuiWrapperProviderService.GetGuiLaw(lawDefinition.Name);
                this.Tooltip.Context = senate;
        }
}
