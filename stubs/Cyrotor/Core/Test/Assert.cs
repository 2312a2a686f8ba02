// Stand-in for the framework's test assertions: a failed assertion throws, which fails the running test.
using System;

namespace Cyrotor.Test
{
	public static class Assert
	{
		public static void Fail(string format, params object[] args)
		{
			string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
			throw new InvalidOperationException("Assertion failed: " + message);
		}

		public static void IsNotNull(object value)
		{
			if (value == null)
			{
				Assert.Fail("Value is null.");
			}
		}
	}
}
