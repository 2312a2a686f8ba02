// Stand-in for the Unity engine: Animator keeps its controller and the parameters set on it; animates nothing.
namespace UnityEngine
{
	using System.Collections.Generic;

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		private readonly HashSet<string> triggers = new HashSet<string>();

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get;
			set;
		}

		public bool isInitialized
		{
			get
			{
				return this.runtimeAnimatorController != null;
			}
		}

		public void SetFloat(string name, float value)
		{
			this.floats[name] = value;
		}

		public void SetBool(string name, bool value)
		{
			this.bools[name] = value;
		}

		public void SetTrigger(string name)
		{
			this.triggers.Add(name);
		}
	}
}
