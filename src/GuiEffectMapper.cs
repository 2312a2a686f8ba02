/*
 * Fills a table with one text line per effect description. LoadEffects copies the given list into
 * its own, reserves that many lines from the prefab, writes each effect's text into its label and
 * arranges the table. UnloadEffects empties both. OptimizeEffects can first drop repeated
 * descriptions from a caller's list in place.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

/// <summary>
/// Lists effect descriptions as lines in a table, one label line per effect.
/// </summary>
public class GuiEffectMapper : GuiBehaviour
{
	public AgeTransform EffectLinesTable;

	public Transform EffectLinePrefab;

	private readonly List<EffectDescription> effects = new List<EffectDescription>();

	public static void OptimizeEffects(List<EffectDescription> effectDescriptions, bool allowDuplicates)
	{
		if (effectDescriptions == null || allowDuplicates)
		{
			return;
		}

		// Identical lines (same text, target, value and tags) are shown once.
		for (int i = effectDescriptions.Count - 1; i > 0; i--)
		{
			// Each entry is checked only against those before it, from the end down, so removing
			// index i leaves the lower indices in place and the earliest of equal entries
			// survives. Example: [A, B, A] loses index 2 and becomes [A, B].
			for (int j = 0; j < i; j++)
			{
				if (GuiEffectMapper.AreSame(effectDescriptions[i], effectDescriptions[j]))
				{
					effectDescriptions.RemoveAt(i);
					break;
				}
			}
		}
	}

	public void LoadEffects(List<EffectDescription> effectDescriptions, bool top = true, bool bottom = false, bool put = true)
	{
		// A null list gives an empty table, and later changes to the caller's list show only after
		// the next load.
		this.effects.Clear();
		if (effectDescriptions != null)
		{
			this.effects.AddRange(effectDescriptions);
		}

		this.EffectLinesTable.ReserveChildren(this.effects.Count, this.EffectLinePrefab, "EffectLine");
		this.EffectLinesTable.RefreshChildrenIList(this.effects, this.RefreshEffectLine);
		this.EffectLinesTable.ArrangeChildren(false);
	}

	public void UnloadEffects()
	{
		this.effects.Clear();
		this.EffectLinesTable.ReserveChildren(0, this.EffectLinePrefab, "EffectLine");
	}

	private void RefreshEffectLine(AgeTransform tableItem, EffectDescription effect, int index)
	{
		tableItem.GetComponent<AgePrimitiveLabel>().Text = effect.ToString();
	}

	private static bool AreSame(EffectDescription left, EffectDescription right)
	{
		return left.Override == right.Override && left.Operator == right.Operator && left.Value == right.Value && left.Symbol == right.Symbol && left.TargetPropertyName == right.TargetPropertyName && left.ConditionTag == right.ConditionTag && left.WhereTag == right.WhereTag && left.OnTag == right.OnTag && left.Class == right.Class && left.On == right.On && left.Where == right.Where;
	}
}
