/*
 * Fills the cell label from the column's bound property and the tooltip from the description
 * property. Floats use the column's digit count and sign setting, other values use ToString, and
 * null gives an empty label.
 */
using Cyrotor.Extensions;
using UnityEngine;

public class GuiTableCellText : GuiTableCell
{
    #region Fields

    public AgePrimitiveLabel Label;

    #endregion

    #region GuiTableCell implementation

    public override void Refresh()
    {
        base.Refresh();

        if (this.property != null)
        {
            object value = this.property.GetValue(this.data, null);
            if (value is float)
            {
                this.Label.Text = ((float)value).ToString(this.ColumnInfo.DigitsNumber, false, this.ColumnInfo.Signed);
            }
            else
            {
                this.Label.Text = (value != null ? value.ToString() : string.Empty);
            }
        }

        if (descriptionProperty != null)
        {
            // A description value that is not a string leaves the tooltip content unchanged.
            object value = descriptionProperty.GetValue(this.data, null);
            if (value is string)
            {
                this.Tooltip.Content = (string)value;
            }
        }
    }

    #endregion
}
