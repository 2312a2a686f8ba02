// Stand-in for the Cyrotor framework: the MonoBehaviour base of the framework's components.
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public class Behaviour : MonoBehaviour
	{
		public bool IsReleased { get; private set; }

		public void Release()
		{
			if (!this.IsReleased)
			{
				this.Releasing();
				this.IsReleased = true;
			}
		}

		protected virtual void Awake()
		{
		}

		protected virtual IEnumerator Start()
		{
			yield break;
		}

		protected virtual void Releasing()
		{
		}
	}
}
