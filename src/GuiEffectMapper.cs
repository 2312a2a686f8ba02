using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;

/// <summary>
/// Lists effect descriptions as lines in a table; the lines are kept, nothing is drawn.
/// </summary>
public class GuiEffectMapper : GuiBehaviour
{
	public AgeTransform EffectLinesTable;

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
		this.effects.Clear();
		if (effectDescriptions != null)
		{
			this.effects.AddRange(effectDescriptions);
		}
	}

	public void UnloadEffects()
	{
		this.effects.Clear();
	}

	private static bool AreSame(EffectDescription left, EffectDescription right)
	{
		return left.Override == right.Override && left.Operator == right.Operator && left.Value == right.Value && left.Symbol == right.Symbol && left.TargetPropertyName == right.TargetPropertyName && left.ConditionTag == right.ConditionTag && left.WhereTag == right.WhereTag && left.OnTag == right.OnTag && left.Class == right.Class && left.On == right.On && left.Where == right.Where;
	}
}
