// Stand-in for the Cyrotor framework: the global service registry (register, get, remove, wait for a service).
using System;
using System.Collections;

namespace Cyrotor.Unity.Framework
{
	public static class Services
	{
		private static readonly ServiceContainer Container = new ServiceContainer();

		public static event EventHandler<ServiceAddedEventArgs> ServiceAdded
		{
			add { Services.Container.ServiceAdded += value; }
			remove { Services.Container.ServiceAdded -= value; }
		}

		public static IServiceContainer ServiceContainer
		{
			get { return Services.Container; }
		}

		public static void AddService<T>(T service) where T : class
		{
			Services.Container.AddService<T>(service);
		}

		public static T GetService<T>() where T : class
		{
			// A database of definitions is served as its interface too.
			return Services.Container.GetService<T>() ?? (T)Databases.Find(typeof(T));
		}

		public static Cyrotor.WeakReference<T> GetServiceWeakRef<T>() where T : class
		{
			// A service nobody registered gives a reference that is not alive (callers test IsAlive).
			return new Cyrotor.WeakReference<T>(Services.Container.GetService<T>());
		}

		public static void RemoveService<T>() where T : class
		{
			Services.Container.RemoveService<T>();
		}

		public static void Clear()
		{
			Services.Container.Clear();
		}

		public static IEnumerator WaitForService<T>(Action<T> callback) where T : class
		{
			T service = Services.GetService<T>();
			while (service == null)
			{
				yield return null;
				service = Services.GetService<T>();
			}

			if (callback != null)
			{
				callback(service);
			}
		}
	}
}
