/*
 * Builds the notification window entry announcing that a metaplot minigame has begun for a team.
 * Bind records the minigame GUID and the team name, and both are serialized. The Minigame getter
 * resolves the GUID through the minigames management service on demand. Bind succeeds only when
 * the minigame exists and the event's empire belongs to the named team. Title, lore text and image
 * are derived from the team name.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMetaplotBegun : GuiNotification
{
	public NotificationMetaplotBegun()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<MetaplotBegunNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public Minigame Minigame
	{
		get
		{
			// A null lookup result is not cached, so every access retries the service until the
			// minigame is found.
			if (this.privateMinigame == null)
			{
				IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
				this.privateMinigame = service.GetMinigameByGUID(this.minigameGUID);
			}
			return this.privateMinigame;
		}
	}
	public StaticString TeamName { get; private set; }
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMetaplotBegun eventMetaplotBegun = gameEvent as EventMetaplotBegun;
		if (eventMetaplotBegun == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.minigameGUID = eventMetaplotBegun.MinigameGUID;
		// Reading Minigame here performs the first lookup; an unknown GUID rejects the binding.
		if (this.Minigame == null)
		{
			return false;
		}
		this.TeamName = eventMetaplotBegun.TeamName;
		MinigameTeam team = this.Minigame.GetTeam(this.TeamName);
		// A missing team, or an empire that is not on the team, yields no notification for that
		// empire.
		if (team == null || !team.Empires.Contains(eventMetaplotBegun.Empire as Empire))
		{
			return false;
		}
		return true;
	}
	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.HighlightText(Gui.GetSymbolString(this.TeamName, false, false) + Gui.InsecableSpace + Gui.GetLocalizedTitle(this.TeamName, false))
		});
	}
	public string GetLoreDescription()
	{
		return Gui.GetLocalizedDescription(this.TeamName);
	}
	public string GetEffectsDescription()
	{
		// The effects text is this notification's description run through Localize.
		return Gui.Localize(this.GetDescription());
	}
	public override Texture2D GetImage()
	{
		// The team named "MetaplotTeamA" gets the Large image; every other team gets the Mood
		// image.
		return Gui.GetTexture(this.guiElement, (this.TeamName == "MetaplotTeamA") ? Gui.ImageSize.Large : Gui.ImageSize.Mood, null);
	}
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.minigameGUID = serializer.SerializeElement<GameEntityGUID>("MinigameGUID", this.minigameGUID);
		this.TeamName = serializer.SerializeElement<StaticString>("TeamName", this.TeamName);
	}
	/// <summary>
	/// Protected so that derived notifications can reach the cached minigame and its GUID.
	/// </summary>
	protected Minigame privateMinigame;
	protected GameEntityGUID minigameGUID;
}
