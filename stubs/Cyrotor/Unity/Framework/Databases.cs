// Stand-in for the Cyrotor framework: the databases of definitions, one per element type.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public static class Databases
	{
		private static readonly Dictionary<Type, object> All = new Dictionary<Type, object>();

		public static IDatabase<T> GetDatabase<T>(bool throwOnError = true)
		{
			object database;
			if (Databases.All.TryGetValue(typeof(T), out database))
			{
				return (IDatabase<T>)database;
			}

			if (throwOnError)
			{
				throw new KeyNotFoundException("There is no database of " + typeof(T).Name + ".");
			}

			return null;
		}

		public static void AddDatabase<T>(IDatabase<T> database)
		{
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}

			Databases.All[typeof(T)] = database;
		}

		/// <summary>
		/// The database of T, made empty and registered when there is none yet.
		/// </summary>
		public static Database<T> GetOrCreateDatabase<T>()
		{
			object database;
			if (!Databases.All.TryGetValue(typeof(T), out database))
			{
				database = new Database<T>();
				Databases.All[typeof(T)] = database;
			}

			return (Database<T>)database;
		}

		// The database a service of type IDatabase<T> stands for, if there is one.
		internal static object Find(Type serviceType)
		{
			object database = null;
			if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IDatabase<>))
			{
				Databases.All.TryGetValue(serviceType.GetGenericArguments()[0], out database);
			}

			return database;
		}

		public static void RemoveDatabase<T>()
		{
			Databases.All.Remove(typeof(T));
		}

		public static void Clear()
		{
			Databases.All.Clear();
		}
	}
}
