// Stand-in for the Unity engine: MonoBehaviour, a script component; started coroutines are kept (the engine loop steps them).
namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	public class MonoBehaviour : Behaviour
	{
		private List<Coroutine> coroutines = new List<Coroutine>();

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

		// The engine copies a script's serialized fields only: the collections a copy's private
		// fields hold are new ones, as the script's initializers make them, not the original's.
		internal override Component CloneComponent()
		{
			MonoBehaviour copy = (MonoBehaviour)base.CloneComponent();
			copy.coroutines = new List<Coroutine>();
			MonoBehaviour fresh = null;
			for (Type type = this.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.FieldType.IsArray || !typeof(ICollection).IsAssignableFrom(field.FieldType) || field.IsDefined(typeof(SerializeFieldAttribute), false) || field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
					{
						continue;
					}
					fresh = fresh ?? (MonoBehaviour)Activator.CreateInstance(this.GetType(), true);
					object value = field.GetValue(fresh);
					if (value != null)
					{
						field.SetValue(copy, value);
					}
				}
			}
			return copy;
		}

		private Coroutine Keep(Coroutine coroutine)
		{
			this.coroutines.Add(coroutine);
			return coroutine;
		}
	}
}
