/*
 * Transfer-resources toggle. The tooltip uses a transfer GUI wrapper built from the fleet as its
 * target. The action's context is the first colonized star system at the fleet's node that is not
 * Lost.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class FleetActionToggleTransferResourcesIn : FleetActionToggle
{
	private static readonly StaticString ReadOnlyTooltipClass = "TransferResourcesFleetAction";
	protected override void RefreshTooltip()
	{
		if (base.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		GuiTransferResourcesFleetAction guiTransferResourcesFleetAction = new GuiTransferResourcesFleetAction(Fleet, EntityActionDefinition);
		base.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
		base.AgeTransform.AgeTooltip.Target = guiTransferResourcesFleetAction;
		base.AgeTransform.AgeTooltip.Context = Entity;
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(EntityActionDefinition.Name), failureInfos, Gui.Rounding.None);
	}
	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		// An invalid node position, a null result from the repository, or only Lost systems each
		// return null instead of a context.
		if (!Fleet.Position.NodePosition.IsValid)
		{
			return null;
		}
		GameNode gameNode = Gui.Game.Galaxy.GameNodes[(int)Fleet.Position.NodePosition.NodeIndex];
		Game.AssertNotNull(gameNode);
		IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		System.Collections.Generic.IEnumerable<ColonizedStarSystem> values = service.GetValues(gameNode.NodePosition);
		if (values == null)
		{
			return null;
		}
		using (System.Collections.Generic.IEnumerator<ColonizedStarSystem> enumerator = values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ColonizedStarSystem current = enumerator.Current;
				// Enumeration stops at the first non-Lost system. For example, with entries Lost
				// then Owned, the second is used.
				if (current.State != StarSystemState.Lost)
				{
					return new EntityActionContext_ColonizedStarSystem(current);
				}
			}
		}
		return null;
	}
}
