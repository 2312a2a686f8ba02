/*
 * Fills one caption group with its localized title and one item row per caption element, binding
 * each row through BindCaptionItem, then lays out the item table and the group itself.
 */
namespace Cyrotor.Unity.Gui
{
    using UnityEngine;

    public class ScanViewCaptionGroup : GuiBehaviour
    {
        public Transform ScanViewCaptionItemPrefab;
        public AgePrimitiveLabel Title;
        public AgeTransform ItemsTable;

        public void Bind(ScanViewCaptionGroupGuiElement captionGroupGuiElement)
        {
            this.Title.Text = global::Gui.Localize(captionGroupGuiElement.Title);
            // Reserving first makes the table hold one child per element before
            // RefreshChildrenIList binds them in order.
            this.ItemsTable.ReserveChildren(captionGroupGuiElement.ScanViewCaptionItemGuiElements.Length, this.ScanViewCaptionItemPrefab, "ScanViewCaptionItem");
            this.ItemsTable.RefreshChildrenIList<ScanViewCaptionItemGuiElement>(captionGroupGuiElement.ScanViewCaptionItemGuiElements, new AgeTransform.RefreshTableItem<ScanViewCaptionItemGuiElement>(this.BindCaptionItem));
            // The item table is arranged before the group so the group's own arrangement sees the
            // table's new size.
            this.ItemsTable.ArrangeChildren(false);
            base.AgeTransform.ArrangeChildren(false);
        }

        private void BindCaptionItem(AgeTransform tableItem, ScanViewCaptionItemGuiElement captionItemGuiElement, int index)
        {
            ScanViewCaptionItem component = tableItem.GetComponent<ScanViewCaptionItem>();
            if (component != null)
            {
                component.Bind(captionItemGuiElement);
            }
        }
    }
}
