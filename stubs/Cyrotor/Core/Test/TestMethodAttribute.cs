// Stand-in for the framework's test method attributes: the category of a test and the scope it runs in.
using System;

namespace Cyrotor.Test
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public abstract class TestMethodAttribute : Attribute
	{
		protected TestMethodAttribute(string category, TestMethodAttribute.Scope scope)
		{
			this.Category = category;
			this.RunScope = scope;
		}

		public enum Scope
		{
			Methods,
			Game
		}

		public string Category { get; private set; }

		public TestMethodAttribute.Scope RunScope { get; private set; }
	}
}
