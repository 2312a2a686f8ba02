/*
 * Special-node notification for a lost special node, which tells a loss to another empire apart
 * from other losses. Bind marks the node as stolen when the event's instigator is set, and that
 * flag is serialized. The title formats the base title with the special node's localized name. The
 * description picks one of two fixed localization keys and adds the instigator only when the node
 * was stolen.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationSpecialNodeLost : NotificationOnSpecialNode
{
	private bool wasStolen;

	public NotificationSpecialNodeLost()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EmpireEvent empireEvent = gameEvent as EmpireEvent;
		global::Gui.AssertNotNull(empireEvent);
		// Any non-null instigator counts as stolen; Bind asserts that the event is an EmpireEvent.
		wasStolen = (empireEvent.Instigator != null);
		return true;
	}

	public override string GetTitle()
	{
		return string.Format(base.GetTitle(), global::Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false));
	}

	public override string GetDescription()
	{
		if (wasStolen)
		{
			return global::Gui.Localize("%NotificationSpecialNodeLostToEmpireDescription", InstigatorToString, GameNode.LocalizedName, global::Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false));
		}
		return global::Gui.Localize("%NotificationSpecialNodeLostDescription", GameNode.LocalizedName, global::Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false));
	}

	public override Texture2D GetImage()
	{
		// The image is the special node definition's texture at mood size.
		return global::Gui.GetTexture(SpecialNode.SpecialNodeDefinition.Name, Gui.ImageSize.Mood, null);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		wasStolen = serializer.SerializeElement<bool>("WasStolen", wasStolen);
	}
}
