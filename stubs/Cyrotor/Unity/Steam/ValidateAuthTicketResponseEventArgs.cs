// Stand-in for the Cyrotor framework: Steam's answer on a user's authentication ticket.
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class ValidateAuthTicketResponseEventArgs : EventArgs
	{
		public ValidateAuthTicketResponseEventArgs(ulong steamID, EAuthSessionResponse authSessionResponse)
		{
			this.Message = new ValidateAuthTicketResponseEventArgs.Data { m_SteamID = steamID, m_eAuthSessionResponse = authSessionResponse };
		}

		public ValidateAuthTicketResponseEventArgs.Data Message { get; private set; }

		public class Data
		{
			public ulong m_SteamID;

			public EAuthSessionResponse m_eAuthSessionResponse;
		}
	}
}
