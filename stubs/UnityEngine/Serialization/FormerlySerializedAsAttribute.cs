// Stand-in for the Unity engine: FormerlySerializedAs, the old saved name of a renamed field.
namespace UnityEngine.Serialization
{
	using System;

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		private readonly string formerName;

		public FormerlySerializedAsAttribute(string oldName)
		{
			this.formerName = oldName;
		}

		public string oldName
		{
			get
			{
				return this.formerName;
			}
		}
	}
}
