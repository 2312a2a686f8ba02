// Stand-in for the Cyrotor framework: services kept by interface type in memory.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public class ServiceContainer : IServiceContainer
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public event EventHandler<ServiceAddedEventArgs> ServiceAdded;

		public void AddService<T>(T service) where T : class
		{
			this.AddService(typeof(T), service);
		}

		public void AddService(Type serviceType, object service)
		{
			if (service == null)
			{
				throw new ArgumentNullException("service");
			}

			if (!serviceType.IsInstanceOfType(service))
			{
				throw new ArgumentException("The service does not implement " + serviceType.FullName + ".");
			}

			this.services[serviceType] = service;
			if (this.ServiceAdded != null)
			{
				this.ServiceAdded(this, new ServiceAddedEventArgs(serviceType, service));
			}
		}

		public T GetService<T>() where T : class
		{
			object service;
			if (this.services.TryGetValue(typeof(T), out service))
			{
				return service as T;
			}

			return null;
		}

		public void RemoveService<T>() where T : class
		{
			this.services.Remove(typeof(T));
		}

		public void Clear()
		{
			this.services.Clear();
		}
	}
}
