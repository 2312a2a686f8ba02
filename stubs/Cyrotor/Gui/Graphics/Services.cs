// Stand-in for the framework's rendering services: services registered per renderer context, looked up by type and context index.
namespace Cyrotor.Unity.Graphics
{
	using System;
	using System.Collections.Generic;

	public static class Services
	{
		private static readonly Dictionary<int, Dictionary<Type, object>> ServicesByContext = new Dictionary<int, Dictionary<Type, object>>();

		public static void AddService<T>(T service, int contextIndex = 0) where T : class
		{
			Dictionary<Type, object> services;
			if (!Services.ServicesByContext.TryGetValue(contextIndex, out services))
			{
				services = new Dictionary<Type, object>();
				Services.ServicesByContext.Add(contextIndex, services);
			}

			services[typeof(T)] = service;
		}

		public static void RemoveService<T>(int contextIndex = 0) where T : class
		{
			Dictionary<Type, object> services;
			if (Services.ServicesByContext.TryGetValue(contextIndex, out services))
			{
				services.Remove(typeof(T));
			}
		}

		public static T GetService<T>(int contextIndex = 0) where T : class
		{
			Dictionary<Type, object> services;
			object service;
			if (Services.ServicesByContext.TryGetValue(contextIndex, out services) && services.TryGetValue(typeof(T), out service))
			{
				return service as T;
			}

			return null;
		}

		public static T GetService<T>(Enum contextId) where T : class
		{
			return Services.GetService<T>(Convert.ToInt32(contextId));
		}

		public static void Clear()
		{
			Services.ServicesByContext.Clear();
		}
	}
}
