// Stand-in for the Unity engine: MonoBehaviour, a script component; a started coroutine runs up to its first yield at once, then is kept (the engine loop steps it).
namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	public class MonoBehaviour : Behaviour
	{
		private List<Coroutine> coroutines = new List<Coroutine>();

		// Set once Awake has run: at Instantiate for a copy's scripts, else by the engine's frame loop.
		private bool awoken;

		// Set by the engine's frame loop: steps a coroutine started on an active object within StartCoroutine.
		private static Action<MonoBehaviour, Coroutine> firstStep;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return this.Keep(new Coroutine(routine, null));
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return this.StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			for (Type type = this.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == methodName && typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
					{
						object[] arguments = (method.GetParameters().Length == 0) ? new object[0] : new object[] { value };
						return this.Keep(new Coroutine((IEnumerator)method.Invoke(this, arguments), methodName));
					}
				}
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				this.coroutines.Remove(routine);
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			this.coroutines.RemoveAll(coroutine => coroutine.Routine == routine);
		}

		public void StopCoroutine(string methodName)
		{
			this.coroutines.RemoveAll(coroutine => coroutine.MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			this.coroutines.Clear();
		}

		// The engine copies a script's serialized fields only: the others hold what the script's initializers
		// give them. The stand-ins' own fields hold the framework's serialized state, their private collections aside.
		internal override Component CloneComponent()
		{
			MonoBehaviour copy = (MonoBehaviour)base.CloneComponent();
			copy.coroutines = new List<Coroutine>();
			copy.awoken = false;
			MonoBehaviour fresh = null;
			for (Type type = this.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				bool standIn = type.Assembly == typeof(MonoBehaviour).Assembly || type.Assembly.GetName().Name == "Cyrotor";
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool privateCollection = !field.IsPublic && !field.FieldType.IsArray && typeof(ICollection).IsAssignableFrom(field.FieldType) && !field.IsDefined(typeof(SerializeFieldAttribute), false) && !field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false);
					if (standIn ? !privateCollection : MonoBehaviour.IsSerialized(field))
					{
						continue;
					}
					fresh = fresh ?? (MonoBehaviour)Activator.CreateInstance(this.GetType(), true);
					object value = field.GetValue(fresh);
					if (value != null || !standIn)
					{
						field.SetValue(copy, value);
					}
				}
			}
			return copy;
		}

		// A public or [SerializeField] field of a type the engine serializes: a value, a serializable class,
		// an engine object, or an array or list of those; never a delegate.
		private static bool IsSerialized(FieldInfo field)
		{
			Type type = field.FieldType;
			bool collection = typeof(ICollection).IsAssignableFrom(type) && !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
			return (field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute), false)) && !field.IsInitOnly && !field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(type) && !collection && (type.IsValueType || type.IsSerializable || typeof(Object).IsAssignableFrom(type));
		}

		// Awake, then OnEnable, of the scripts of an active object and of its children that have not awoken,
		// as the engine does when it places a copy.
		internal static void Wake(GameObject gameObject)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
			{
				if (behaviour && !behaviour.awoken)
				{
					behaviour.awoken = true;
					behaviour.Call("Awake");
					if (behaviour.isActiveAndEnabled)
					{
						behaviour.Call("OnEnable");
					}
				}
			}
			foreach (Transform child in gameObject.transform.GetChildrenCopy())
			{
				MonoBehaviour.Wake(child.gameObject);
			}
		}

		private void Call(string methodName)
		{
			MethodInfo method = this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try
			{
				if (method != null)
				{
					method.Invoke(this, null);
				}
			}
			catch (TargetInvocationException exception)
			{
				Debug.LogError(string.Format("{0}.{1}: {2}", this.GetType().Name, methodName, exception.InnerException));
			}
		}

		private Coroutine Keep(Coroutine coroutine)
		{
			this.coroutines.Add(coroutine);
			if (MonoBehaviour.firstStep != null && this.gameObject.activeInHierarchy)
			{
				MonoBehaviour.firstStep(this, coroutine);
			}
			return coroutine;
		}
	}
}
