// The game's line of one chat message in the chat panel.
using Cyrotor.Unity.Session;

public class ChatLine : GuiPanel
{
	public AgePrimitiveLabel MessageLabel;

	public ChatMessage ChatMessage { get; private set; }

	public Alliance AllianceMessage { get; set; }

	public void Bind(ChatMessage chatMessage, ILobbySlotProvider lobbySlotProvider)
	{
		this.ChatMessage = chatMessage;
		if (this.MessageLabel != null)
		{
			this.MessageLabel.Text = chatMessage.Text;
		}
	}

	public void Unbind()
	{
		this.ChatMessage = null;
		this.AllianceMessage = null;
	}
}
