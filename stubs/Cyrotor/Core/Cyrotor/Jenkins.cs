// Stand-in for the framework's Jenkins helper: messages and variables for the build server, written to the console and kept in memory.
using System;
using System.Collections.Generic;

namespace Cyrotor
{
	public static class Jenkins
	{
		private static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

		public static void Log(string format, params object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			Console.WriteLine("[Jenkins] " + message);
		}

		public static void SetVariable(string name, string value)
		{
			lock (Jenkins.Variables)
			{
				Jenkins.Variables[name] = value;
			}

			Console.WriteLine("[Jenkins] " + name + "=" + value);
		}

		public static string GetVariable(string name)
		{
			lock (Jenkins.Variables)
			{
				string value;
				return Jenkins.Variables.TryGetValue(name, out value) ? value : null;
			}
		}
	}
}
