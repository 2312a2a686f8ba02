// Stand-in for the Unity engine: MissingComponentException, thrown when a needed component is absent.
namespace UnityEngine
{
	using System;

	public class MissingComponentException : Exception
	{
		public MissingComponentException(string message)
			: base(message)
		{
		}
	}
}
