/*
 * One toggle row in a filter menu; it holds the filter name and its position so the toggle
 * callback can update the right entry.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class GuiTableFilterItem : GuiBehaviour
{
    #region Fields

    public AgeControlToggle Toggle;

    public AgePrimitiveLabel Label;
    #endregion

    #region Properties

    public string FilterName { get; private set; }
    public int Index { get; private set; }
    #endregion

    #region Public methods

    public void Refresh(GameObject client, string filterName, bool state, int index)
    {
        FilterName = filterName;
        Index = index;
        Label.Text = Gui.Localize(filterName);
        Toggle.State = state;
        // Toggle switches are reported to client, which the filter menu passes as its own game
        // object.
        Toggle.OnSwitchObject = client;
    }
    #endregion
}
