using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Base for the notifications about a quest of an empire; the quest is saved by GUID and the
/// empire by index, and both are found again after loading.
/// </summary>
public abstract class NotificationQuest : GuiNotification
{
	private Quest quest;

	private GameEntityGUID questGuid = GameEntityGUID.Zero;

	private Empire empire;

	private int empireIndex = -1;

	protected NotificationQuest()
	{
	}

	private GuiQuest guiQuest;

	public GuiQuest GuiQuest
	{
		get
		{
			if ((this.guiQuest == null || this.guiQuest.Quest != this.Quest) && this.Quest != null)
			{
				this.guiQuest = GuiQuest.Create(this.Quest);
			}
			return this.guiQuest;
		}
	}

	// Lets the player dismiss the notification even while a choice is pending.
	public bool CanForceDismiss { get; set; }

	public Quest Quest
	{
		get
		{
			if (this.quest == null && this.questGuid != GameEntityGUID.Zero)
			{
				IQuestRepositoryService service = Services.GetService<IQuestRepositoryService>();
				Quest found;
				if (service != null && service.TryGetValue(this.questGuid, out found))
				{
					this.quest = found;
				}
			}
			return this.quest;
		}
		protected set
		{
			this.quest = value;
			this.questGuid = (value != null) ? value.GUID : GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			if (this.empire == null && this.empireIndex >= 0)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Game game = (gameService != null) ? gameService.Game as Game : null;
				if (game != null && this.empireIndex < game.Empires.Length)
				{
					this.empire = game.Empires[this.empireIndex];
				}
			}
			return this.empire;
		}
		protected set
		{
			this.empire = value;
			this.empireIndex = (value != null) ? value.Index : -1;
		}
	}

	protected string GetLocalizedQuestTitle()
	{
		return (this.GuiQuest != null) ? this.GuiQuest.Title : string.Empty;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.questGuid = serializer.SerializeAttribute<GameEntityGUID>("QuestGUID", this.questGuid);
		this.empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.empireIndex);
	}
}
