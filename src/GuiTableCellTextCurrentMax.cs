/*
 * Gives text cells a helper that writes "current/max" with each part formatted separately; a float
 * max of zero shows "-" instead.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using UnityEngine;

public class GuiTableCellTextCurrentMax : GuiTableCellText
{
    #region Public methods
    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        // The interactive argument is dropped, so cells of this type always bind as
        // non-interactive.
        base.Bind(columnInfo, data, false);
    }

    protected void FormatMinMax(object minValue, object maxValue, Gui.Rounding rounding, int handleHighAmountDigitThreshold = -1)
    {
        if (maxValue is float && (float)maxValue == 0f)
        {
            this.Label.Text = "-";
            return;
        }

        string minText;
        if (minValue is float)
        {
            // A negative threshold turns high-amount formatting off; otherwise it turns on once
            // the value reaches 10 to the threshold, so threshold 3 with 1500 gives true, since
            // 1500 >= 1000.
            bool handleHighAmounts = handleHighAmountDigitThreshold < 0 ? false : ((float)minValue).CompareTo(Mathf.Pow(10, handleHighAmountDigitThreshold)) >= 0;
            minText = Gui.FormatAmount((float)minValue, handleHighAmounts, rounding, false, 0);
        }
        else
        {
            // Values that are not floats are printed with ToString.
            minText = minValue.ToString();
        }

        string maxText;
        if (maxValue is float)
        {
            bool handleHighAmounts = handleHighAmountDigitThreshold < 0 ? false : ((float)maxValue).CompareTo(Mathf.Pow(10, handleHighAmountDigitThreshold)) >= 0;
            maxText = Gui.FormatAmount((float)maxValue, handleHighAmounts, rounding, false, 0);
        }
        else
        {
            maxText = maxValue.ToString();
        }

        this.Label.Text = (string.Format("{0}/{1}", minText, maxText));
    }
    #endregion
}
