/*
 * Scan view window type that adds nothing to its base.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class TradeScanViewWindow : GuiLayeredScanViewWindow
{
}
