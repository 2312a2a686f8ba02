// Stand-in for the Unity engine: GameObject keeps its components, active state and (through its Transform) its hierarchy in memory.
namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// Holds its Transform, attached first, and its other components in one list. Lookups, active
	/// checks and messages walk that list and the Transform hierarchy. Cloning records each
	/// original object in the hierarchy with its copy in one map, then points reference fields of
	/// copied scripts at those copies. Unity remaps only serialized fields, lists included; this
	/// remaps fields of any visibility, but only single references and arrays. SetActive here just
	/// sets a flag, without the OnEnable and OnDisable calls Unity makes. Layer takes any number,
	/// where Unity rejects layers outside 0 to 31. SendMessage calls one method per script, from
	/// the most derived class upward that has a match: one taking the value if found, else one with
	/// no argument.
	/// </summary>
	public sealed class GameObject : Object
	{
		private List<Component> components = new List<Component>();
		private Transform transformComponent;
		private bool active = true;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			this.transformComponent = new Transform();
			this.Attach(this.transformComponent);
		}

		public GameObject(string name, params Type[] components)
			: this(name)
		{
			foreach (Type componentType in components)
			{
				this.AddComponent(componentType);
			}
		}

		public Transform transform
		{
			get
			{
				return this.transformComponent;
			}
		}

		public GameObject gameObject
		{
			get
			{
				return this;
			}
		}

		public bool activeSelf
		{
			get
			{
				return this.active;
			}
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!this.active)
				{
					return false;
				}
				Transform parent = this.transformComponent.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public int layer
		{
			get;
			set;
		}

		public void SetActive(bool value)
		{
			this.active = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return this.transformComponent;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			this.Attach(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in this.components)
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			this.CollectComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			this.CollectComponents(results);
		}

		public T GetComponentInChildren<T>()
		{
			return this.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] found = this.GetComponentsInChildren<T>(includeInactive);
			return (found.Length > 0) ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			this.CollectComponentsInChildren(result, includeInactive);
			return result.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform current = this.transformComponent; current != null; current = current.parent)
			{
				if (current.gameObject.activeInHierarchy)
				{
					T component = current.gameObject.GetComponent<T>();
					if (component != null)
					{
						return component;
					}
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			this.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			this.SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = this.Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			bool received = false;
			for (Transform current = this.transformComponent; current != null; current = current.parent)
			{
				received |= current.gameObject.Deliver(methodName, value);
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal void Attach(Component component)
		{
			component.AttachTo(this);
			this.components.Add(component);
		}

		internal void Detach(Component component)
		{
			this.components.Remove(component);
		}

		internal int IndexOfComponent(Component component)
		{
			return this.components.IndexOf(component);
		}

		internal Component ComponentAt(int index)
		{
			return this.components[index];
		}

		internal override Object CloneObject()
		{
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			GameObject copy = this.CloneHierarchy(copies);
			copy.name = this.name + "(Clone)";
			foreach (Object copied in copies.Values)
			{
				if (copied is MonoBehaviour)
				{
					GameObject.RemapReferences(copied, copies);
				}
			}
			return copy;
		}

		internal override void DestroyObjectNow()
		{
			if (this.IsDestroyed)
			{
				return;
			}
			base.DestroyObjectNow();
			foreach (Transform child in this.transformComponent.GetChildrenCopy())
			{
				child.gameObject.DestroyObjectNow();
			}
			this.transformComponent.SetParent(null, true);
			foreach (Component component in this.components.ToArray())
			{
				component.MarkDestroyed();
			}
			this.components.Clear();
		}

		// Like the engine, references a copied script holds to objects of the copied hierarchy are
		// pointed at their copies (plain fields and arrays).
		private static void RemapReferences(Object copied, Dictionary<Object, Object> copies)
		{
			for (Type type = copied.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(copied);
					Object reference = value as Object;
					Object replacement;
					if (!object.ReferenceEquals(reference, null) && copies.TryGetValue(reference, out replacement))
					{
						field.SetValue(copied, replacement);
						continue;
					}
					Object[] references = value as Object[];
					if (references != null && !field.IsInitOnly)
					{
						Object[] remapped = null;
						for (int index = 0; index < references.Length; index++)
						{
							if (!object.ReferenceEquals(references[index], null) && copies.TryGetValue(references[index], out replacement))
							{
								remapped = remapped ?? (Object[])references.Clone();
								remapped[index] = replacement;
							}
						}
						if (remapped != null)
						{
							field.SetValue(copied, remapped);
						}
					}
				}
			}
		}

		private GameObject CloneHierarchy(Dictionary<Object, Object> copies)
		{
			GameObject copy = (GameObject)base.CloneObject();
			copies.Add(this, copy);
			copy.components = new List<Component>();
			foreach (Component component in this.components)
			{
				Component componentCopy = component.CloneComponent();
				copies.Add(component, componentCopy);
				componentCopy.AttachTo(copy);
				copy.components.Add(componentCopy);
				if (component == this.transformComponent)
				{
					copy.transformComponent = (Transform)componentCopy;
				}
			}
			copy.transformComponent.ResetHierarchy();
			foreach (Transform child in this.transformComponent.GetChildrenCopy())
			{
				GameObject childCopy = child.gameObject.CloneHierarchy(copies);
				childCopy.transform.SetParent(copy.transformComponent, false);
			}
			return copy;
		}

		private void CollectComponents<T>(List<T> result)
		{
			foreach (Component component in this.components)
			{
				if (component is T)
				{
					result.Add((T)(object)component);
				}
			}
		}

		private void CollectComponentsInChildren<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !this.activeInHierarchy)
			{
				return;
			}
			this.CollectComponents(result);
			for (int index = 0; index < this.transformComponent.childCount; index++)
			{
				this.transformComponent.GetChild(index).gameObject.CollectComponentsInChildren(result, includeInactive);
			}
		}

		private bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (Component component in this.components.ToArray())
			{
				if (!(component is MonoBehaviour))
				{
					continue;
				}
				for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					MethodInfo method = GameObject.FindReceiver(type, methodName, value);
					if (method != null)
					{
						object[] arguments = (method.GetParameters().Length == 0) ? new object[0] : new object[] { value };
						method.Invoke(component, arguments);
						received = true;
						break;
					}
				}
			}
			return received;
		}

		private static MethodInfo FindReceiver(Type type, string methodName, object value)
		{
			MethodInfo withoutArgument = null;
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
				{
					return method;
				}
				if (parameters.Length == 0)
				{
					withoutArgument = method;
				}
			}
			return withoutArgument;
		}
	}
}
