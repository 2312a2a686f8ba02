using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;

/// <summary>
/// What the AI's request segments name. An element type is the element type of a database: a route
/// name below, else the name of a game type, with or without its "Definition" ending (any case).
/// </summary>
public static class RestSegmentMethods
{
	private static readonly Dictionary<string, Type> ElementTypesByRouteName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
	{
		{ "constructibles", typeof(ConstructibleElement) },
		{ "law", typeof(LawDefinition) },
	};

	/// <summary>
	/// The elements of the database of that type; none, with an error logged, when there is no such
	/// type or database.
	/// </summary>
	public static IEnumerable<object> GetElements(string elementType)
	{
		Type type = RestSegmentMethods.GetElementType(elementType);
		IEnumerable database = null;
		if (type != null)
		{
			MethodInfo getDatabase = typeof(Databases).GetMethod("GetDatabase").MakeGenericMethod(type);
			database = getDatabase.Invoke(null, new object[] { false }) as IEnumerable;
		}

		if (database == null)
		{
			Cyrotor.Diagnostics.LogError("There is no database of elements '{0}'.", elementType);
			yield break;
		}

		foreach (object element in database)
		{
			yield return element;
		}
	}

	private static Type GetElementType(string elementType)
	{
		if (string.IsNullOrEmpty(elementType))
		{
			return null;
		}

		Type type;
		if (RestSegmentMethods.ElementTypesByRouteName.TryGetValue(elementType, out type))
		{
			return type;
		}

		Assembly assembly = typeof(RestSegmentMethods).Assembly;
		return assembly.GetType(elementType, false, true) ?? assembly.GetType(elementType + "Definition", false, true);
	}
}
