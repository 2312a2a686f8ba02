/*
 * Base for hero notifications: it holds the hero as a GuiHero but saves only the hero's GUID. Bind
 * wraps the event's hero. After a read, the GuiHero getter looks the GUID up in the entity
 * repository and caches the wrapper, and Load fails when that lookup finds nothing. The image is
 * the hero's mood picture.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationHeroUpdate : GuiNotification
{
	private GameEntityGUID serializableHeroGuid;

	private GuiHero guiHero;

	/// <summary>
	/// Resolves lazily: while the cache is empty and the GUID is valid, each read repeats the
	/// lookup. A failed lookup logs an error and returns null.
	/// </summary>
	public GuiHero GuiHero
	{
		get
		{
			if (guiHero == null && serializableHeroGuid.IsValid)
			{
				IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity value;
				if (service.TryGetValue(serializableHeroGuid, out value))
				{
					Hero hero = value as Hero;
					Gui.AssertNotNull(hero);
					guiHero = new GuiHero(hero);
				}
				else
				{
					Gui.LogError("Could not retrieve entity #{0}", serializableHeroGuid);
				}
			}
			return guiHero;
		}
		// Keeps the saved GUID in step with the wrapper. Setting null clears the cache but keeps
		// the old GUID, so the next read rebuilds the wrapper from it.
		set
		{
			guiHero = value;
			if (value != null && value.Hero != null)
			{
				serializableHeroGuid = value.Hero.GUID;
			}
		}
	}

	public NotificationHeroUpdate()
	{
		NotificationWindow = Gui.GuiService.GetWindow<HeroUpdateNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnHero eventOnHero = gameEvent as EventOnHero;
		if (eventOnHero == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		GuiHero = new GuiHero(eventOnHero.Hero);
		return true;
	}

	public override bool Load()
	{
		// A hero no longer found after loading fails the load, so the notification is removed.
		return GuiHero != null && base.Load();
	}

	public override Texture2D GetImage()
	{
		GuiHero hero = GuiHero;
		if (hero == null)
		{
			return null;
		}
		return hero.GetImage(Gui.ImageSize.Mood);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the GUID is stored; after a read the wrapper stays empty until GuiHero is first
		// accessed.
		serializableHeroGuid = serializer.SerializeElement("HeroGUID", serializableHeroGuid);
	}
}
