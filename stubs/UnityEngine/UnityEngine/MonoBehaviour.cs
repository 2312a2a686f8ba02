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

		internal override Component CloneComponent()
		{
			MonoBehaviour copy = (MonoBehaviour)base.CloneComponent();
			copy.coroutines = new List<Coroutine>();
			return copy;
		}

		private Coroutine Keep(Coroutine coroutine)
		{
			this.coroutines.Add(coroutine);
			return coroutine;
		}
	}
}
