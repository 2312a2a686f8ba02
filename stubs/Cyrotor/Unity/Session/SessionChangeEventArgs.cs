// Stand-in for the Cyrotor framework: tells what happened to which session.
using System;

namespace Cyrotor.Unity.Session
{
	public class SessionChangeEventArgs : EventArgs
	{
		public SessionChangeEventArgs(SessionChangeAction action, Session session)
		{
			this.Action = action;
			this.Session = session;
		}

		public SessionChangeAction Action { get; private set; }

		public Session Session { get; private set; }
	}
}
