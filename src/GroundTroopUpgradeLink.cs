/*
 * Draws the connector between two consecutive upgrade nodes. It spans from the middle of the start
 * node's right edge to the middle of the end node's left edge, is enabled once the start node
 * leaves Locked, and takes UnlockedColor only when the start node is Unlocked. It listens to both
 * nodes' UpgradeStateChanged and recomputes on every change, and Unbind removes those handlers.
 */
using Cyrotor;
using System;
using UnityEngine;

public class GroundTroopUpgradeLink : GroundTroopParametrer
{
  public Color AvailableColor = Color.white;
  public Color UnlockedColor = Color.green;
  public AgePrimitiveLine Line;
  private GroundTroopUpgrade start;
  private GroundTroopUpgrade end;

  public void Bind(GroundTroopUpgrade start, GroundTroopUpgrade end)
  {
    this.start = start;
    this.end = end;
    start.UpgradeStateChanged += new Action<StaticString, GroundTroopUpgrade.State>(this.GroundTroopUpgrade_UpgradeSelectionChanged);
    end.UpgradeStateChanged += new Action<StaticString, GroundTroopUpgrade.State>(this.GroundTroopUpgrade_UpgradeSelectionChanged);
    this.Refresh();
  }

  public void Unbind()
  {
    // Unity's overloaded null check, so a destroyed node is treated as null and its handler is not
    // removed.
    if (this.start != (UnityEngine.Object) null)
    {
      this.start.UpgradeStateChanged -= new Action<StaticString, GroundTroopUpgrade.State>(this.GroundTroopUpgrade_UpgradeSelectionChanged);
      this.start = (GroundTroopUpgrade) null;
    }
    if (this.end != (UnityEngine.Object) null)
    {
      this.end.UpgradeStateChanged -= new Action<StaticString, GroundTroopUpgrade.State>(this.GroundTroopUpgrade_UpgradeSelectionChanged);
      this.end = (GroundTroopUpgrade) null;
    }
  }

  public void Refresh()
  {
    // Example: a start node at X 10, width 50, Y 0, height 20 gives a start point of (60, 10). An
    // end node at X 100, Y 40, height 20 gives an end point of (100, 50), so the link is 40 wide
    // and 40 high. Height is negative when the end node sits higher.
    float startX = this.start.AgeTransform.X + this.start.AgeTransform.Width;
    float startY = this.start.AgeTransform.Y + this.start.AgeTransform.Height * 0.5f;
    float endX = this.end.AgeTransform.X;
    float endY = this.end.AgeTransform.Y + this.end.AgeTransform.Height * 0.5f;
    this.AgeTransform.X = startX;
    this.AgeTransform.Y = startY;
    this.AgeTransform.Width = endX - startX;
    this.AgeTransform.Height = endY - startY;
    // Relies on the State enum order, so Available, TmpUnlocked and Unlocked all enable the link.
    this.AgeTransform.Enable = this.start.CurrentState > GroundTroopUpgrade.State.Locked;
    this.Line.TintColor = this.start.CurrentState != GroundTroopUpgrade.State.Unlocked ? this.AvailableColor : this.UnlockedColor;
  }

  private void GroundTroopUpgrade_UpgradeSelectionChanged(StaticString upgradeName, GroundTroopUpgrade.State state)
  {
    this.Refresh();
  }
}
