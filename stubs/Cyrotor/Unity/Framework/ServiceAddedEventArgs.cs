// Stand-in for the Cyrotor framework: tells which service was just registered.
using System;

namespace Cyrotor.Unity.Framework
{
	public class ServiceAddedEventArgs : EventArgs
	{
		public ServiceAddedEventArgs(Type serviceType, object service)
		{
			this.ServiceType = serviceType;
			this.Service = service;
		}

		public Type ServiceType { get; private set; }

		public object Service { get; private set; }
	}
}
