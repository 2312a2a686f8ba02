// Stand-in for the Unity engine: Component, a part attached to a GameObject, reaching its siblings and hierarchy.
namespace UnityEngine
{
	/// <summary>
	/// Passes lookups and messages on to the owning GameObject. Cloning copies the whole owner and
	/// returns the copy's component at the same index. Destroying a Transform is silently ignored
	/// here, where Unity logs an error.
	/// </summary>
	public class Component : Object
	{
		private GameObject owner;

		public GameObject gameObject
		{
			get
			{
				return this.owner;
			}
		}

		public Transform transform
		{
			get
			{
				return (this.owner != null) ? this.owner.transform : null;
			}
		}

		public override string name
		{
			get
			{
				return (this.owner != null) ? this.owner.name : base.name;
			}
			set
			{
				if (this.owner != null)
				{
					this.owner.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>()
		{
			return this.owner.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return this.owner.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return this.owner.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return this.owner.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.owner.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return this.owner.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return this.owner.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			this.owner.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			this.owner.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			this.owner.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			this.owner.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			this.owner.SendMessageUpwards(methodName, value);
		}

		internal void AttachTo(GameObject gameObject)
		{
			this.owner = gameObject;
		}

		internal virtual Component CloneComponent()
		{
			return (Component)base.CloneObject();
		}

		internal void MarkDestroyed()
		{
			base.DestroyObjectNow();
		}

		internal override Object CloneObject()
		{
			GameObject copy = (GameObject)this.owner.CloneObject();
			int index = this.owner.IndexOfComponent(this);
			return copy.ComponentAt(index);
		}

		internal override void DestroyObjectNow()
		{
			if (this.IsDestroyed || this is Transform)
			{
				return;
			}
			base.DestroyObjectNow();
			if (this.owner != null)
			{
				this.owner.Detach(this);
			}
		}
	}
}
