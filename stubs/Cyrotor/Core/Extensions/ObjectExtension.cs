// Stand-in for the framework's object extensions: only the marker attribute for structs a debug dump may print.
namespace Cyrotor.Extensions
{
	using System;

	public static class ObjectExtension
	{
		[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = false)]
		public class DumpableStructAttribute : Attribute
		{
		}
	}
}
