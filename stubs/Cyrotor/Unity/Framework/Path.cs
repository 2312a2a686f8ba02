// Stand-in for the framework's application paths: the folder the application runs from and files under it.
namespace Cyrotor.Unity.Framework
{
	using System;

	public static class Path
	{
		public static string FullPath
		{
			get
			{
				return System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
			}
		}

		public static string GetFullPath(string relativePath)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(Path.FullPath, relativePath));
		}
	}
}
