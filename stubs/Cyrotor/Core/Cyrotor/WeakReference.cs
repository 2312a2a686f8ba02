// Stand-in for the framework's WeakReference<T>: a typed weak reference to a service or object.
namespace Cyrotor
{
	public class WeakReference<T> where T : class
	{
		private readonly System.WeakReference<T> reference;

		public WeakReference(T target)
		{
			this.reference = new System.WeakReference<T>(target);
		}

		public static implicit operator WeakReference<T>(T target)
		{
			return new WeakReference<T>(target);
		}

		public static explicit operator T(WeakReference<T> reference)
		{
			return reference == null ? null : reference.Target;
		}

		public bool IsAlive
		{
			get
			{
				T target;
				return this.reference.TryGetTarget(out target) && target != null;
			}
		}

		public T Target
		{
			get
			{
				T target;
				return this.reference.TryGetTarget(out target) ? target : null;
			}

			set
			{
				this.reference.SetTarget(value);
			}
		}
	}
}
