/*
 * Builds the checkbox lines when loaded: one row per line element, hidden if any of its
 * prerequisites fails for the empire and otherwise bound to the client window. The banner's height
 * is taken from the table. On show, the lines are refreshed only if at least one row is visible;
 * otherwise the banner itself is hidden. Unload unbinds every line the table returns.
 */
namespace Cyrotor.Unity.Gui
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;
    using UnityEngine;

    public class ScanViewWindowCheckboxBanner : ScanViewWindowSection
    {
        public Transform CheckboxLinePrefab;
        public AgeTransform CheckboxLineTable;

        public override void Load(global::GuiWindow client)
        {
            base.Load(client);

            if (this.ScanViewGuiElement.ScanViewCheckboxLineGuiElements != null && this.ScanViewGuiElement.ScanViewCheckboxLineGuiElements.Length > 0)
            {
                this.CheckboxLineTable.ReserveChildren(this.ScanViewGuiElement.ScanViewCheckboxLineGuiElements.Length, this.CheckboxLinePrefab, typeof(ScanViewCheckboxLine).Name);
                this.CheckboxLineTable.RefreshChildrenArray<ScanViewCheckboxLineGuiElement>(this.ScanViewGuiElement.ScanViewCheckboxLineGuiElements, new AgeTransform.RefreshTableItem<ScanViewCheckboxLineGuiElement>(this.BindCheckboxLine));
                this.CheckboxLineTable.ArrangeChildren(false);
            }

            // Set even when there are no elements, so the banner follows whatever height the table
            // has.
            base.AgeTransform.Height = this.CheckboxLineTable.Height;
        }

        public override void Unload()
        {
            base.Unload();

            ScanViewCheckboxLine[] children = this.CheckboxLineTable.GetChildren<ScanViewCheckboxLine>(true);
            foreach (ScanViewCheckboxLine line in children)
            {
                line.Unbind();
            }
        }

        public override void OnShow(bool instant)
        {
            // Rows hidden by failed prerequisites are not counted, so a banner whose lines all
            // fail stays hidden.
            if (this.CheckboxLineTable.GetVisibleChildrenCount() > 0)
            {
                base.OnShow(instant);

                ScanViewCheckboxLine[] children = this.CheckboxLineTable.GetChildren<ScanViewCheckboxLine>(true);
                foreach (ScanViewCheckboxLine line in children)
                {
                    line.Refresh();
                }
            }
            else
            {
                base.AgeTransform.Visible = false;
            }
        }

        private void BindCheckboxLine(AgeTransform tableItem, ScanViewCheckboxLineGuiElement guiElement, int index)
        {
            ScanViewCheckboxLine component = tableItem.GetComponent<ScanViewCheckboxLine>();
            if ((component != null) && (guiElement != null))
            {
                // Visibility is reset before the checks so only a failing prerequisite hides the
                // row; a null prerequisite array means the row is always shown.
                component.AgeTransform.Visible = true;
                if (guiElement.Prerequisites != null)
                {
                    for (int i = 0; i < guiElement.Prerequisites.Length; i++)
                    {
                        // The first failure hides the row and returns before Bind, so hidden rows
                        // are never bound.
                        if (!PrerequisiteHelper.CheckPrerequisite(this.Empire, guiElement.Prerequisites[i]))
                        {
                            component.AgeTransform.Visible = false;
                            return;
                        }
                    }
                }
                component.Bind(base.Client, guiElement);
            }
        }
    }
}
