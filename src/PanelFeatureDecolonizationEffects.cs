/*
 * Lists what decolonizing a star system gives back: an optional colonization-ship line, then one
 * line per nonzero resource amount. Any outpost buyout refund is merged into the EmpireMoney
 * amount. A ColonizedStarSystem context and an IDecolonizationEffectsProvider target are required,
 * and the row hides when no lines result.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureDecolonizationEffects : GuiPanelFeature
{
	public AgePrimitiveLabel GainsLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			FailAndHide("Expected ColonizedStarSystem as Context. Got {0}", (context != null) ? context.GetType() : null);
			return;
		}
		IDecolonizationEffectsProvider decolonizationEffectsProvider = target as IDecolonizationEffectsProvider;
		if (decolonizationEffectsProvider == null)
		{
			FailAndHide("Expected IDecolonizationEffectsProvider as Context. Got {0}", (target != null) ? target.GetType() : null);
			return;
		}
		string result = string.Empty;
		bool providesColonizationShip = decolonizationEffectsProvider.ProvidesColonizationShip(colonizedStarSystem);
		if (providesColonizationShip)
		{
			result += Gui.Localize("%PanelFeatureDecolonizationEffectsColonizationShip");
		}
		DepartmentOfTheInterior agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		bool canBuyOutposts = agency != null && agency.CanBuyOutposts;
		// No refund is computed when a colonization ship is provided or the empire cannot buy
		// outposts.
		float outpostRefund = (providesColonizationShip || !canBuyOutposts) ? 0f : DepartmentOfTheTreasury.GetOutpostBuyoutRefound(null, colonizedStarSystem.Empire);
		Cyrotor.Collections.Pair<StaticString, float>[] resources = decolonizationEffectsProvider.GetResources(colonizedStarSystem);
		if (resources != null)
		{
			for (int i = 0; i < resources.Length; i++)
			{
				StaticString resourceName = resources[i].First;
				float amount = resources[i].Second;
				// The refund is folded into the first EmpireMoney entry and then zeroed, so it is
				// counted once; e.g. 40 money plus a 10 refund shows 50.
				if (Mathf.Abs(outpostRefund) > float.Epsilon && resourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
				{
					amount += outpostRefund;
					outpostRefund = 0f;
				}
				AppendResource(resourceName, amount, ref result);
			}
		}
		// Adds the refund as its own line when no EmpireMoney entry absorbed it; a zero refund
		// adds nothing.
		AppendResource(DepartmentOfTheTreasury.Resources.EmpireMoney, outpostRefund, ref result);
		GainsLabel.Text = result;
		base.AgeTransform.ArrangeChildren(true);
		if (string.IsNullOrEmpty(GainsLabel.Text))
		{
			base.AgeTransform.Visible = false;
		}
	}

	private void AppendResource(StaticString resource, float value, ref string result)
	{
		// Values within float.Epsilon of zero are skipped. Each appended line is separated from
		// earlier text by a newline.
		if (Mathf.Abs(value) > float.Epsilon)
		{
			if (!string.IsNullOrEmpty(result))
			{
				result += "\n";
			}
			result = result + value.ToString(0, false, false) + " " + Gui.GetSymbolString(resource);
		}
	}
}
