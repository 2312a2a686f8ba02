// Stand-in for the framework's GameObject extensions: hierarchy path, layers and optional messages.
using UnityEngine;

namespace Cyrotor.Extensions
{
	public static class GameObjectExtensions
	{
		public static string GetPath(this GameObject gameObject, string separator)
		{
			if (gameObject == null)
			{
				return string.Empty;
			}

			string glue = string.IsNullOrEmpty(separator) ? "/" : separator;
			string path = gameObject.name;
			Transform parent = gameObject.transform.parent;
			while (parent != null)
			{
				path = parent.gameObject.name + glue + path;
				parent = parent.parent;
			}

			return path;
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			if (gameObject == null)
			{
				return;
			}

			gameObject.layer = layer;
			Transform transform = gameObject.transform;
			for (int index = 0; index < transform.childCount; index++)
			{
				transform.GetChild(index).gameObject.SetLayerRecursively(layer);
			}
		}

		public static void SendMessageNullable(this GameObject gameObject, string methodName, object value)
		{
			if (gameObject != null)
			{
				gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
