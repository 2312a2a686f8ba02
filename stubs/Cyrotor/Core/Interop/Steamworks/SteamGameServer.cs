// Stand-in for the framework's Steamworks game server interface: with no Steam, no ticket can be checked.
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public class SteamGameServer
	{
		private readonly HashSet<ulong> authSessions = new HashSet<ulong>();

		public bool HeartbeatsEnabled { get; private set; }

		public bool IsLoggedOn { get; private set; }

		public static void Shutdown()
		{
		}

		public EBeginAuthSessionResult BeginAuthSession(ref byte[] ticket, uint ticketLength, ulong steamID)
		{
			if (ticket == null || ticketLength == 0u || ticketLength > ticket.Length)
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
			}

			if (!this.authSessions.Add(steamID))
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
			}

			// A well-formed new ticket still gets InvalidTicket here, whereas Steamworks checks
			// the ticket and can answer OK.
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}

		public void EndAuthSession(ulong steamID)
		{
			this.authSessions.Remove(steamID);
		}

		public void EnableHeartbeats(bool enabled)
		{
			this.HeartbeatsEnabled = enabled;
		}

		public void LogOff()
		{
			this.IsLoggedOn = false;
		}
	}
}
