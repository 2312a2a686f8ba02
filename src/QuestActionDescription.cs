using Cyrotor;

/// <summary>
/// What a quest action does, as told to the player; it lasts Duration turns (0: at once).
/// </summary>
public class QuestActionDescription
{
	public QuestActionDescription(StaticString description, int duration)
	{
		this.Description = description;
		this.Duration = duration;
	}

	public StaticString Description { get; private set; }

	public int Duration { get; set; }

	public bool IsOnGoing()
	{
		return this.Duration > 0;
	}

	public string ToGuiString(bool showDuration)
	{
		string text = Gui.Localize(this.Description);
		if (showDuration && this.Duration > 0)
		{
			text = string.Format("{0} ({1})", text, this.Duration);
		}
		return text;
	}
}
