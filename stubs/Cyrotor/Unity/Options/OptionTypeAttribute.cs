// Stand-in for the Cyrotor framework: marks a property as a player option, with its key and place in the list.
using System;

namespace Cyrotor.Unity.Options
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public abstract class OptionTypeAttribute : Attribute
	{
		protected OptionTypeAttribute(string name)
		{
			this.Name = name;
			this.Latent = true;
		}

		public string Name { get; private set; }

		public int Priority { get; set; }

		public bool Latent { get; set; }
	}
}
