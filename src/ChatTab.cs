// The game's tab of the chat panel (all players); its filters say which messages it shows.
public class ChatTab : GuiBehaviour
{
	public ChatMessageOption MessageFilters;
}
