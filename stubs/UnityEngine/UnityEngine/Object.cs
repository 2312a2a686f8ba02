// Stand-in for the Unity engine: Object, the base of engine objects, with names, copies, destruction and Unity's null test for destroyed objects.
namespace UnityEngine
{
	using System;

	public class Object
	{
		private static int nextInstanceId = 1;

		private int instanceId;
		private string objectName;
		private bool destroyed;

		public Object()
		{
			this.instanceId = Object.nextInstanceId++;
			this.objectName = string.Empty;
		}

		public virtual string name
		{
			get
			{
				return this.objectName;
			}
			set
			{
				this.objectName = value;
			}
		}

		internal bool IsDestroyed
		{
			get
			{
				return this.destroyed;
			}
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Object.Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Object.Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Object.Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Object.Instantiate((Object)original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Object.Instantiate((Object)original, position, rotation, parent);
		}

		public static Object Instantiate(Object original)
		{
			return Object.Instantiate(original, null, false);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Object.Instantiate(original, parent, false);
		}

		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			return Object.Place(original, parent, worldPositionStays, null, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Object.Instantiate(original, position, rotation, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Object.Place(original, parent, false, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				// This stub marks the object destroyed at once, so it compares equal to null
				// straight away, where Unity's Destroy waits until after the current Update loop.
				obj.DestroyObjectNow();
			}
		}

		public static void Destroy(Object obj, float t)
		{
			// The delay t is ignored here, so destruction happens now, where Unity destroys the
			// object only after t seconds.
			Object.Destroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Object.Destroy(obj);
		}

		public static void DestroyObject(Object obj, float t)
		{
			// As in Destroy with a delay, t is ignored and the object is destroyed at once, unlike
			// Unity, which waits t seconds.
			Object.Destroy(obj);
		}

		public int GetInstanceID()
		{
			return this.instanceId;
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null)
			{
				return false;
			}
			return this == otherObject;
		}

		public override int GetHashCode()
		{
			return this.instanceId;
		}

		public override string ToString()
		{
			return this.name + " (" + this.GetType().FullName + ")";
		}

		public static implicit operator bool(Object exists)
		{
			return !Object.IsNullOrDestroyed(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = Object.IsNullOrDestroyed(x);
			bool yNull = Object.IsNullOrDestroyed(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return object.ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		internal virtual Object CloneObject()
		{
			Object copy = (Object)this.MemberwiseClone();
			copy.instanceId = Object.nextInstanceId++;
			copy.destroyed = false;
			return copy;
		}

		internal virtual void DestroyObjectNow()
		{
			this.destroyed = true;
		}

		private static bool IsNullOrDestroyed(Object obj)
		{
			return object.ReferenceEquals(obj, null) || obj.destroyed;
		}

		// The copy is placed, then its scripts wake, as the engine does within Instantiate.
		private static Object Place(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Object copy = original.CloneObject();
			Transform transform = Object.TransformOf(copy);
			if (transform != null)
			{
				if (parent != null)
				{
					transform.SetParent(parent, worldPositionStays);
				}
				if (position.HasValue)
				{
					transform.position = position.Value;
					transform.rotation = rotation;
				}
				MonoBehaviour.Wake(transform.gameObject);
			}
			return copy;
		}

		private static Transform TransformOf(Object obj)
		{
			GameObject gameObject = obj as GameObject;
			if (gameObject != null)
			{
				return gameObject.transform;
			}
			Component component = obj as Component;
			if (component != null)
			{
				return component.transform;
			}
			return null;
		}
	}
}
