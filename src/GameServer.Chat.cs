/*
 * Relays a chat line on the server. It looks up the sender's alliance once, then collects the
 * Steam ID of every connection not marked disconnected, dropping other players outside that
 * alliance when the alliance option is set. It sends a single server chat message to that list.
 */
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

public partial class GameServer
{
	/// <summary>
	/// Hands a player's line on to the connected players its option names: every player, or the
	/// sender and the members of the sender's alliance. An empty line is dropped.
	/// </summary>
	private void ProcessClientChatMessage(GameClientChatMessage chatMessage, SteamID steamIDRemote)
	{
		IPlayerRepositoryService playerRepository = Services.GetService<IPlayerRepositoryService>();
		// Text made only of whitespace counts as empty, and the player repository is needed to
		// resolve players.
		if (chatMessage == null || string.IsNullOrEmpty(chatMessage.Text) || chatMessage.Text.Trim().Length == 0 || playerRepository == null)
		{
			return;
		}
		Player sender = playerRepository.GetPlayerBySteamID(steamIDRemote);
		IAllianceRepositoryService allianceRepository = Services.GetService<IAllianceRepositoryService>();
		// An unknown sender or a missing alliance service leaves this null, so an alliance-only
		// line then reaches only the sender.
		Alliance senderAlliance = (sender != null && allianceRepository != null) ? allianceRepository.FindAllianceOf(sender.Empire) : null;
		List<SteamID> recipients = new List<SteamID>();
		foreach (GameClientConnection connection in this.GameClientConnections.Values)
		{
			if (connection.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
			{
				continue;
			}
			// The sender's own connection skips this filter, so the line echoes back to them.
			if ((chatMessage.Option & ChatMessageOption.RecipientAlliance) != ChatMessageOption.NoOption && connection.SteamIDRemote != steamIDRemote)
			{
				Player player = playerRepository.GetPlayerBySteamID(connection.SteamIDRemote);
				if (senderAlliance == null || player == null || allianceRepository.FindAllianceOf(player.Empire) != senderAlliance)
				{
					continue;
				}
			}
			recipients.Add(connection.SteamIDRemote);
		}
		if (recipients.Count == 0)
		{
			return;
		}
		Message message = new GameServerChatMessage(steamIDRemote, chatMessage.Text, chatMessage.Option);
		this.MessageBox.SendMessage(ref message, recipients.ToArray());
	}
}
