/*
 * Shows a troop's life as two bars so that a loss drains away visibly. RefreshProgress moves the
 * remaining bar straight to the new health and records the gap as DelayedDamage, while the
 * delayed-damage bar stays at the old Health. ApplyDelayedDamage then starts one coroutine. After
 * DamageDelay seconds it lowers Health by one small step per fixed update, shrinking the delayed
 * bar and updating both labels. Refresh resets both bars to the base Health, so RefreshProgress
 * must follow it with the new value.
 */
using Cyrotor;
using Cyrotor.Extensions;
using System.Collections;
using UnityEngine;

public class TroopCellDynamic : TroopCell
{
	public AgePrimitiveImage TroopLifeDelayedDamageBar;

	public AgePrimitiveLabel DamageCountLabel;

	private UnityEngine.Coroutine delayedDamageApplicationCoroutine;

	public float DamageDelay = 1f;

	/// <summary>
	/// Each fixed-update step removes DamageApplicationSpeed × 0.01 of health, so at 1 a drain of
	/// 0.3 takes about 30 steps.
	/// </summary>
	public float DamageApplicationSpeed = 1f;

	private float DelayedDamage { get; set; }

	public override void Refresh(GameObject client, GuiTroop guiTroop, int initialUnitCount, int finalUnitCount, TroopCell.TroopCountFormat format, bool isOnLeft)
	{
		base.Refresh(client, guiTroop, initialUnitCount, finalUnitCount, format, isOnLeft);
		this.TroopLifeDelayedDamageBar.TintColor = guiTroop.Empire.DefaultColor;
		// Passing the current Health to RefreshProgress below leaves DelayedDamage at 0 and hides
		// the damage label.
		this.TroopLifeDelayedDamageBar.Visible = ((double)base.Health > 0.0);
		this.TroopLifeDelayedDamageBar.AgeTransform.PercentRight = base.Health * 100f;
		this.RefreshProgress(base.Health);
	}

	public void RefreshProgress(float newHealth)
	{
		// Only the lower bound matters here: a gain in health gives 0 delayed damage rather than a
		// negative one.
		this.DelayedDamage = Mathf.Clamp(base.Health - newHealth, 0f, 3.40282347E+38f);
		this.TroopLifeRemainingBar.Visible = ((double)newHealth > 0.0);
		this.TroopLifeRemainingBar.AgeTransform.PercentRight = newHealth * 100f;
		if ((double)this.DelayedDamage > 0.0)
		{
			this.DamageCountLabel.Visible = true;
			// The pending loss is shown negated, as a decrease.
			this.DamageCountLabel.Text = (this.DelayedDamage * -1f).ToString(0, true, false);
		}
		else
		{
			this.DamageCountLabel.Visible = false;
		}
	}

	public void ApplyDelayedDamage()
	{
		// Only one drain runs at a time; a call during a drain does not restart it, but a
		// RefreshProgress made meanwhile changes the DelayedDamage the loop reads.
		if (this.delayedDamageApplicationCoroutine == null && (double)this.DelayedDamage > 0.0)
		{
			this.delayedDamageApplicationCoroutine = this.StartCoroutine(this.DelayedDamageApplicationCoroutine());
		}
	}

	public IEnumerator DelayedDamageApplicationCoroutine()
	{
		yield return new WaitForSeconds(this.DamageDelay);
		while ((double)this.DelayedDamage > 0.0)
		{
			// Min keeps the last step from overshooting, so DelayedDamage ends at exactly 0 and
			// Health at the target.
			float incrementValue = Mathf.Min(this.DelayedDamage, this.DamageApplicationSpeed * 0.01f);
			this.DelayedDamage -= incrementValue;
			base.Health -= incrementValue;
			this.TroopLifeDelayedDamageBar.Visible = ((double)base.Health > 0.0);
			this.TroopLifeDelayedDamageBar.AgeTransform.PercentRight = base.Health * 100f;
			this.TroopCount.Text = base.Health.ToString(0, true, false) + base.GuiTroop.CommonSymbolString;
			this.DamageCountLabel.Visible = ((double)this.DelayedDamage > 0.0);
			this.DamageCountLabel.Text = (this.DelayedDamage * -1f).ToString(0, true, false);
			yield return new WaitForFixedUpdate();
		}
		// Cleared when the loop ends or the cell is disabled, so a later ApplyDelayedDamage can start a new drain.
		this.delayedDamageApplicationCoroutine = null;
	}

	private void OnDisable()
	{
		this.delayedDamageApplicationCoroutine = null;
	}
}
