// Stand-in for the Cyrotor framework: keeps the current session and tells listeners what happens to it.
using System;

namespace Cyrotor.Unity.Session
{
	public class SessionService : ISessionService
	{
		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public Session Session { get; private set; }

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
