// Stand-in for the framework's FunctionalTestMethod attribute: marks a static coroutine method as a functional test of a category.
using System;

namespace Cyrotor.Test
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class FunctionalTestMethodAttribute : Attribute
	{
		public FunctionalTestMethodAttribute(string category)
		{
			this.Category = category;
		}

		public string Category { get; private set; }
	}
}
