/*
 * Builds the notification shown when the metaplot finishes, choosing its texts by outcome. Title,
 * lore and effects keys get a "LostBack" or "LostNotBack" suffix depending on whether the player's
 * empire holds a simulation descriptor named "MetaplotLostBack". The same test picks the image
 * size. The check runs on every call, so it follows the empire's current descriptors.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class NotificationMetaplotFinished : GuiNotification
{
	public NotificationMetaplotFinished()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<MetaplotFinishedNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMetaplotFinished eventMetaplotFinished = gameEvent as EventMetaplotFinished;
		if (eventMetaplotFinished == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		return true;
	}
	public override string GetTitle()
	{
		return base.GetTitle() + this.GetLostStatusSuffix();
	}
	public string GetLoreDescription()
	{
		// Builds a key from the base description. For example, a description key "X" becomes
		// "XLoreLostBack" when the descriptor is present and "XLoreNotBack"-style
		// "XLoreLostNotBack" otherwise.
		return this.GetDescription() + "Lore" + this.GetLostStatusSuffix();
	}
	public string GetEffectsDescription()
	{
		return this.GetDescription() + "Effects" + this.GetLostStatusSuffix();
	}
	public override Texture2D GetImage()
	{
		// Large image when the lost are back, Mood image otherwise.
		return Gui.GetTexture(this.guiElement, this.LostAreBack(Gui.PlayerEmpire) ? Gui.ImageSize.Large : Gui.ImageSize.Mood, null);
	}
	public bool LostAreBack(Empire empire)
	{
		// Linear scan over the empire's descriptors that stops at the first name match; an empire
		// with no descriptors returns false.
		foreach (SimulationDescriptor simulationDescriptor in empire.GetSimulationDescriptors())
		{
			if (simulationDescriptor.Name == NotificationMetaplotFinished.MetaplotLostBackDescriptorName)
			{
				return true;
			}
		}
		return false;
	}
	public string GetLostStatusSuffix()
	{
		return this.LostAreBack(Gui.PlayerEmpire) ? NotificationMetaplotFinished.LostBackSuffix : NotificationMetaplotFinished.LostNotBackSuffix;
	}
	public static readonly StaticString MetaplotLostBackDescriptorName = "MetaplotLostBack";
	public static readonly string LostBackSuffix = "LostBack";
	public static readonly string LostNotBackSuffix = "LostNotBack";
}
