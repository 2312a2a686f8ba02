/*
 * Builds an information notification for a minigame objective secured on a galaxy node. Bind
 * stores the node position, the winner and the minigame definition name, and all three are
 * serialized as attributes. The node itself is resolved from its position by the positioning
 * service when first needed. Each text and image key is first templated with string.Format using
 * the minigame name and winner. Title and description are then localized with the node's name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinigameObjectiveSecured : GuiNotification
{
	public NotificationMinigameObjectiveSecured()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public StaticString MinigameName { get; private set; }
	public StaticString Winner { get; private set; }
	public GameNode GameNode
	{
		get
		{
			// Looked up through the positioning service on first access and cached; a null result
			// is retried on the next access.
			if (this.gameNode == null)
			{
				IPositioningService service = Services.GetService<IPositioningService>();
				Game.AssertNotNull(service);
				this.gameNode = service.GetGameNode(this.nodePosition);
			}
			return this.gameNode;
		}
	}
	public override bool HasLocation
	{
		get
		{
			// Always reports a location, so ShowLocation is always offered.
			return true;
		}
	}
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMinigameObjectiveSecured eventMinigameObjectiveSecured = gameEvent as EventMinigameObjectiveSecured;
		if (eventMinigameObjectiveSecured == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.nodePosition = eventMinigameObjectiveSecured.Objective.GameNode.NodePosition;
		this.Winner = eventMinigameObjectiveSecured.Objective.Winner;
		this.MinigameName = eventMinigameObjectiveSecured.Objective.Minigame.MinigameDefinition.Name;
		return true;
	}
	public override string GetTitle()
	{
		// string.Format fills {0} with MinigameName and {1} with Winner, so one key template
		// selects a per-minigame, per-winner entry. A key containing a placeholder beyond {1}
		// makes string.Format throw FormatException.
		string text = string.Format(base.GetTitle(), this.MinigameName, this.Winner);
		return Gui.Localize(text, new object[]
		{
			this.GameNode.LocalizedName
		});
	}
	public override string GetDescription()
	{
		string text = string.Format(base.GetDescription(), this.MinigameName, this.Winner);
		return Gui.Localize(text, new object[]
		{
			this.GameNode.LocalizedName
		});
	}
	public override Texture2D GetIcon(StaticString imageSize)
	{
		// The icon path for the requested size is templated the same way and then loaded as a
		// dynamic texture.
		string staticString = string.Format(base.GuiElement.Icons[imageSize], this.MinigameName, this.Winner);
		return AgeManager.Instance.FindDynamicTexture(staticString, false, false);
	}
	public override Texture2D GetImage()
	{
		// The image always uses the Large icon template.
		string staticString = string.Format(base.GuiElement.Icons[Gui.ImageSize.Large], this.MinigameName, this.Winner);
		return AgeManager.Instance.FindDynamicTexture(staticString, false, false);
	}
	public override void ShowLocation()
	{
		// The explicit cast throws InvalidCastException for a node that does not implement
		// IGameEntityWithGalaxyPosition.
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((IGameEntityWithGalaxyPosition)this.GameNode);
	}
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Only the position is saved; GameNode is rebuilt from it on demand after a load.
		this.nodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.nodePosition);
		this.Winner = serializer.SerializeAttribute<StaticString>("Winner", this.Winner);
		this.MinigameName = serializer.SerializeAttribute<StaticString>("MinigameName", this.MinigameName);
	}
	private GameNode gameNode;
	private NodePosition nodePosition;
}
