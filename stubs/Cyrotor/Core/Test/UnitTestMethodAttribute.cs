// Stand-in for the framework's UnitTestMethod attribute: marks a method as a unit test of a category and scope.
using System;

namespace Cyrotor.Test
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class UnitTestMethodAttribute : TestMethodAttribute
	{
		public UnitTestMethodAttribute(string category, TestMethodAttribute.Scope scope)
			: base(category, scope)
		{
		}
	}
}
