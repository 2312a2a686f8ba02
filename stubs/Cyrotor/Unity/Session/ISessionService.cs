// Stand-in for the Cyrotor framework: the service that holds the current session.
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
	public interface ISessionService : IService
	{
		event EventHandler<SessionChangeEventArgs> SessionChange;

		Session Session { get; }
	}
}
