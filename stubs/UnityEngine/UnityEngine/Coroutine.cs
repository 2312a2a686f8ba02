// Stand-in for the Unity engine: Coroutine, a started routine kept by its MonoBehaviour.
namespace UnityEngine
{
	using System.Collections;

	public sealed class Coroutine : YieldInstruction
	{
		internal Coroutine(IEnumerator routine, string methodName)
		{
			this.Routine = routine;
			this.MethodName = methodName;
		}

		internal IEnumerator Routine
		{
			get;
			private set;
		}

		internal string MethodName
		{
			get;
			private set;
		}
	}
}
