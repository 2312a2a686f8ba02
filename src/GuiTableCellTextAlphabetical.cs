/*
 * Sorts a text column by its string after AgeUtils.CleanLine, with a fixed SortInversion of 1;
 * values that are not strings fall back to the base comparable.
 */
using System.Text;

public class GuiTableCellTextAlphabetical : GuiTableCellText
{
    #region Fields

    /// <summary>
    /// Reused buffer for CleanLine output, so sorting needs no new builder per call.
    /// </summary>
    private StringBuilder cleanLine = new StringBuilder();

    #endregion

    #region AgeTransform implementation

    public override int SortInversion { get { return 1; } protected set { } }

    public override void SetComparable(object data)
    {
        object value = this.property.GetValue(data, null);
        if (value is string)
        {
            AgeUtils.CleanLine(value as string, ref this.cleanLine);
            this.Comparable = this.cleanLine.ToString();
        }
        else
        {
            base.SetComparable(data);
        }
    }

    #endregion
}
