// Stand-in for the Cyrotor framework: a component that, when it starts, waits for the services it needs and registers its own.
using System;
using System.Collections;

namespace Cyrotor.Unity.Framework
{
	public class Manager : Behaviour
	{
		public bool IsBound { get; private set; }

		public int LastErrorCode { get; private set; }

		public string LastErrorMessage { get; private set; }

		public virtual IEnumerator BindServices()
		{
			yield break;
		}

		protected override IEnumerator Start()
		{
			IEnumerator binding = this.BindServices();
			while (binding.MoveNext())
			{
				yield return binding.Current;
			}

			this.IsBound = true;
		}

		protected void SetLastError(int code, string message)
		{
			this.LastErrorCode = code;
			this.LastErrorMessage = message;
		}

		/// <summary>
		/// Waits until the service is registered, then hands it to the callback.
		/// </summary>
		protected IEnumerator BindService<T>(Action<T> callback = null) where T : class
		{
			return Services.WaitForService<T>(callback);
		}
	}
}
