// Stand-in for the Cyrotor framework: names the method that says whether an option may be used now.
using System;

namespace Cyrotor.Unity.Options
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class OptionTypeConstrainedAttribute : Attribute
	{
		public OptionTypeConstrainedAttribute(string constraintMethodName)
		{
			this.ConstraintMethodName = constraintMethodName;
		}

		public string ConstraintMethodName { get; private set; }
	}
}
