/*
 * Scan-view window that adds no members to the layered scan-view base.
 */
using System;

using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Object = UnityEngine.Object;
using Cyrotor.Unity.Graphics;

public class EconomyScanViewWindow : GuiLayeredScanViewWindow
{ }
