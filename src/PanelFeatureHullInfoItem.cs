/*
 * Holds one hull info row: a description label and its value label, both bound by
 * PanelFeatureHullInfoGroup.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHullInfoItem : GuiBehaviour
{
    public ImagedLabel Description;

    public ImagedLabel Variable;
}
