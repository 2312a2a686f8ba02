/*
 * Shows a law filter's localized title and exposes its name to callers. Bind stores the name and
 * clears the tooltip text, and Unbind clears the name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class LawFilter : GuiBehaviour
{
        public AgeControlToggle Toggle;
        public AgePrimitiveLabel TitleLabel;
        public AgeTooltip Tooltip;

        public StaticString LawFilterName { get; private set; }

        public void Bind(StaticString lawFilterName, UnityEngine.GameObject client)
        {
                this.LawFilterName = lawFilterName;
                this.TitleLabel.Text = Gui.GetTitle(this.LawFilterName);

                this.Tooltip.Content = string.Empty;
        }

        public void Unbind()
        {
                this.LawFilterName = null;
        }
}
