// Stand-in for the framework's string extensions.
namespace Cyrotor.Extensions
{
	public static class StringExtensions
	{
		public static string TypeNameFromAssemblyQualifiedName(this string assemblyQualifiedName)
		{
			if (string.IsNullOrEmpty(assemblyQualifiedName))
			{
				return assemblyQualifiedName;
			}

			int comma = assemblyQualifiedName.IndexOf(',');
			string fullName = comma < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, comma);
			int dot = fullName.LastIndexOf('.');
			return dot < 0 ? fullName.Trim() : fullName.Substring(dot + 1).Trim();
		}
	}
}
