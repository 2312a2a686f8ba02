/*
 * Keeps the weights of the ground troop types in balance: when one repartiter asks to raise or
 * lower its ratio, its weight moves by at most one step and the opposite change is spread over the
 * other repartiters that accept a delta. The constructor subscribes to each line's repartiter, and
 * Reset loads current weights and unlock states from DepartmentOfDefense. After every weight or
 * lock change, trial runs of PrepareWeightChange decide which plus and minus buttons are
 * force-disabled. compensatorList is shared scratch state: PrepareWeightChange fills it,
 * ApplyWeightChange consumes it, and it is cleared after each trial. Clear unsubscribes from every
 * repartiter and leaves the manager with no repartiter array.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundTroopRepartiterManager
{
  /// <summary>
  /// Largest weight change a single plus or minus request can make, in either direction.
  /// </summary>
  private readonly float delta = 1f;
  /// <summary>
  /// Floor on the size of each compensator's share, so a small change is not split into ever
  /// smaller pieces.
  /// </summary>
  private readonly float minimalDelta = 0.5f;
  /// <summary>
  /// Stays at -1 until Reset reads the real total from DepartmentOfDefense.
  /// </summary>
  private float totalWeight = -1f;
  private List<GroundTroopRepartiter> compensatorList = new List<GroundTroopRepartiter>();
  public DepartmentOfDefense DepartmentOfDefense;
  private GroundTroopRepartiter[] repartiters;

  public event Action RepartitionChanged;

  public GroundTroopRepartiterManager(GroundTroopManagementLine[] lines)
  {
    this.repartiters = new GroundTroopRepartiter[lines.Length];
    for (int index = 0; index < lines.Length; ++index)
    {
      GroundTroopRepartiter repartiter = lines[index].Repartiter;
      this.repartiters[index] = repartiter;
      repartiter.RatioChangeRequested += new Action<GroundTroopRepartiter, bool>(this.OnRatioChangeRequestedCb);
      repartiter.LockStateChanged += new Action<GroundTroopRepartiter, bool>(this.OnLockChangedCb);
      // Repartiters are stored by position, and GetCurrentWeight indexes them by the troop type
      // cast to int, so line order must match the enum order.
      Gui.Assert((int) repartiter.TroopType == index, "Invalid Line order. Be prepared to encounter unexpected behaviours.");
    }
  }

  public void Clear()
  {
    for (int index = 0; index < this.repartiters.Length; ++index)
    {
      GroundTroopRepartiter repartiter = this.repartiters[index];
      repartiter.RatioChangeRequested -= new Action<GroundTroopRepartiter, bool>(this.OnRatioChangeRequestedCb);
      repartiter.LockStateChanged -= new Action<GroundTroopRepartiter, bool>(this.OnLockChangedCb);
    }
    this.repartiters = (GroundTroopRepartiter[]) null;
  }

  public void Reset()
  {
    // Without a department every type is disabled and reset to weight 0 out of a total of 1.
    if (this.DepartmentOfDefense != null)
    {
      this.totalWeight = this.DepartmentOfDefense.GetTroopTotalWeight();
      for (int index = 0; index < this.repartiters.Length; ++index)
      {
        GroundTroopRepartiter repartiter = this.repartiters[index];
        float troopWeight = this.DepartmentOfDefense.GetTroopWeight(repartiter.TroopType);
        repartiter.FilterGroup.Enable = this.DepartmentOfDefense.HasUnlockedTroopType(repartiter.TroopType, null);
        repartiter.Reset(troopWeight, this.totalWeight);
      }
    }
    else
    {
      for (int index = 0; index < this.repartiters.Length; ++index)
      {
        GroundTroopRepartiter repartiter = this.repartiters[index];
        repartiter.FilterGroup.Enable = false;
        repartiter.Reset(0.0f, 1f);
      }
    }
    // Button availability depends on the new weights, so it is recomputed after every reset.
    this.RefreshForceDisable();
  }

  public float GetCurrentWeight(GroundBattleTroopType troopType)
  {
    return this.repartiters[(int) troopType].CurrentWeight;
  }

  private float ComputePossibleDelta(GroundTroopRepartiter repartiter, bool positive)
  {
    float minimum;
    float maximum;
    repartiter.ManoeuvreRange(out minimum, out maximum);
    // Clamps the fixed step to the repartiter's manoeuvre range: with maximum 0.4, a positive
    // request gives Min(0.4, 1) = 0.4; with minimum -3, a negative request gives Max(-3, -1) = -1.
    return !positive ? Mathf.Max(minimum, -this.delta) : Mathf.Min(maximum, this.delta);
  }

  /// <summary>
  /// Returns whether the other repartiters can absorb delta. On return, compensationDelta holds the
  /// signed share per compensator and compensatorList holds the compensators that accepted it.
  /// </summary>
  private bool PrepareWeightChange(GroundTroopRepartiter target, float delta, out float compensationDelta)
  {
    this.compensatorList.Clear();
    compensationDelta = 0.0f;
    for (int index = 0; index < this.repartiters.Length; ++index)
    {
      GroundTroopRepartiter repartiter = this.repartiters[index];
      if (repartiter.TroopType != target.TroopType && repartiter.AcceptDelta)
        this.compensatorList.Add(repartiter);
    }
    float f = -delta;
    float compensationSign = Mathf.Sign(f);
    bool allCompensatorsAccept = false;
    // Each pass splits the opposite of delta evenly. The first compensator that rejects its share
    // is dropped, and the split is recomputed over fewer members until all accept or none remain.
    // Example: delta 1 with 3 compensators gives 0.333, raised to 0.5, so -0.5 each; if one
    // refuses, the next pass tries -0.5 on the remaining 2.
    while (!allCompensatorsAccept && this.compensatorList.Count > 0)
    {
      allCompensatorsAccept = true;
      compensationDelta = Mathf.Abs(f / (float) this.compensatorList.Count);
      // The floor is applied to the magnitude before the sign is put back.
      compensationDelta = Mathf.Max(compensationDelta, this.minimalDelta);
      compensationDelta *= compensationSign;
      // Walks backwards so RemoveAt does not shift unvisited items, and stops at the first
      // rejection to restart the split.
      for (int index = this.compensatorList.Count - 1; index >= 0 && allCompensatorsAccept; --index)
      {
        GroundTroopRepartiter compensator = this.compensatorList[index];
        if (!compensator.CanApplyDelta(compensationDelta))
        {
          this.compensatorList.RemoveAt(index);
          allCompensatorsAccept = false;
        }
      }
    }
    float totalCompensation = Mathf.Abs((float) this.compensatorList.Count * compensationDelta);
    // Because of the floor, the shares can cover more than needed: 3 × 0.5 = 1.5 is at least 1, so
    // the change is allowed.
    return totalCompensation >= Mathf.Abs(delta);
  }

  private void ApplyWeightChange(GroundTroopRepartiter target, float delta)
  {
    // remainingBalance tracks how much is still to be compensated. If preparation fails, nothing is applied and
    // remainingBalance stays at -delta.
    float remainingBalance = -delta;
    float compensationDelta;
    if (this.PrepareWeightChange(target, delta, out compensationDelta))
    {
      this.ApplyDelta(target, delta);
      for (int index = 0; index < this.compensatorList.Count && (double) remainingBalance != 0.0; ++index)
      {
        // Each step is clamped to the remaining balance, so the total applied is exactly -delta.
        // With balance -1 and shares of -0.5, two compensators take -0.5 each and the loop ends at
        // zero. With delta 0.4 and a share of -0.5, the step is Max(-0.5, -0.4) = -0.4.
        float step = (double) remainingBalance < 0.0 ? Mathf.Max(compensationDelta, remainingBalance) : Mathf.Min(compensationDelta, remainingBalance);
        this.ApplyDelta(this.compensatorList[index], step);
        remainingBalance -= step;
      }
      this.compensatorList.Clear();
    }
    this.RefreshForceDisable();
    Gui.Assert((double) remainingBalance == 0.0, "Weight not fully compensated ({0} balance)", (object) remainingBalance);
  }

  private void ApplyDelta(GroundTroopRepartiter repartiter, float delta)
  {
    Gui.Assert(repartiter.CanApplyDelta(delta));
    repartiter.ApplyDelta(delta);
  }

  /// <summary>
  /// For each unlocked repartiter, tries the largest plus and minus steps it could make. A button
  /// is disabled when that step is zero or the others cannot compensate it. Locked repartiters keep
  /// their previous flags.
  /// </summary>
  private void RefreshForceDisable()
  {
    float ratio = 0.0f;
    float compensationDelta = 0.0f;
    for (int index = 0; index < this.repartiters.Length; ++index)
    {
      GroundTroopRepartiter repartiter = this.repartiters[index];
      if (!repartiter.IsLocked)
      {
        ratio = this.ComputePossibleDelta(repartiter, true);
        repartiter.ForcePlusButtonDisable = (double) ratio <= 0.0 || !this.PrepareWeightChange(repartiter, ratio, out compensationDelta);
        // PrepareWeightChange leaves compensators in the shared list, so it is emptied after each
        // trial.
        this.compensatorList.Clear();
        repartiter.ForceMinusButtonDisable = (double) (ratio = this.ComputePossibleDelta(repartiter, false)) >= 0.0 || !this.PrepareWeightChange(repartiter, ratio, out compensationDelta);
        this.compensatorList.Clear();
      }
    }
  }

  private void OnRatioChangeRequestedCb(GroundTroopRepartiter repartiter, bool positive)
  {
    float delta = this.ComputePossibleDelta(repartiter, positive);
    // A zero step means the repartiter is at its range limit, so nothing is applied and no event
    // is raised.
    if ((double) delta == 0.0)
      return;
    this.ApplyWeightChange(repartiter, delta);
    if (this.RepartitionChanged == null)
      return;
    this.RepartitionChanged();
  }

  private void OnLockChangedCb(GroundTroopRepartiter repartiter, bool locked)
  {
    // A lock change alters which repartiters can move or compensate, so only button availability
    // is recomputed.
    this.RefreshForceDisable();
  }
}
