// Stand-in for the Cyrotor framework: keeps the current session and tells listeners what happens to it.
using System;

namespace Cyrotor.Unity.Session
{
	public class SessionService : ISessionService
	{
		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public Session Session { get; private set; }

		/// <summary>
		/// Opens a lobby that this process hosts for the local user and makes it the current session.
		/// </summary>
		public Session OpenSession(SessionMode sessionMode, Cyrotor.Interop.Steamworks.SteamID steamIDUser)
		{
			Session session = new Session(sessionMode, true);
			session.SteamIDUser = steamIDUser;
			session.SteamIDServer = steamIDUser;
			this.ChangeSession(SessionChangeAction.Create, session);
			this.ChangeSession(SessionChangeAction.CreateSucceeded, session);
			return session;
		}

		/// <summary>
		/// Leaves the current session; there is none after.
		/// </summary>
		public void CloseSession()
		{
			Session session = this.Session;
			if (session == null)
			{
				return;
			}

			this.ChangeSession(SessionChangeAction.Leave, session);
			this.ChangeSession(SessionChangeAction.Leaved, null);
		}

		public void ChangeSession(SessionChangeAction action, Session session)
		{
			this.Session = session;
			if (this.SessionChange != null)
			{
				this.SessionChange(this, new SessionChangeEventArgs(action, session));
			}
		}
	}
}
