// The game's chat tab of the player's alliance.
public class ChatTabAlliance : ChatTab
{
}
