// Stand-in for the framework's Diagnostics.Exception: an exception whose message is formatted from its arguments.
namespace Cyrotor
{
	public static partial class Diagnostics
	{
		public class Exception : System.Exception
		{
			public Exception(string message)
				: base(message)
			{
			}

			public Exception(string format, params object[] args)
				: base(args == null || args.Length == 0 ? format : string.Format(format, args))
			{
			}
		}
	}
}
